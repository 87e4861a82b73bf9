using System;
using System.Collections.Generic;

namespace FactoryHostClient.Wpf.Helpers;

/// <summary>
/// Catalog of the E127 smoke initialization templates shown in the <b>E127 Smoke Init</b> panel:
/// step order, step labels, sections and recipe-list defaults.
/// </summary>
public static class E127SmokeInitCatalog
{
    /// <summary>
    /// Section names double as the values GetSection returns, and IsWaferFlowTemplate compares
    /// against WaferFlowSection, so panel grouping follows these strings.
    /// </summary>
    public const string InitSection = "Init";
    public const string RecipeSection = "Recipe Navigation";
    public const string WaferFlowSection = "Wafer Flow";

    public const string DefaultProcessJobId = "VFH-E127-PJ01";
    public const string DefaultControlJobId = "VFH-CJ01";

    /// <summary>Default carrier id.</summary>
    public const string DefaultCarrierId = "AHA5";

    /// <summary>Default lot name.</summary>
    public const string DefaultLotName = "Lot_AHA5";

    /// <summary>Default recipe path.</summary>
    public const string DefaultRecipePath = @"Engineering\Recipe.rcp";

    /// <summary>Default IMM id.</summary>
    public const string DefaultImmId = "TELE127";

    /// <summary>Default substrate source.</summary>
    public const string DefaultSubstSource = "TRACK";

    /// <summary>Process wait time in seconds.</summary>
    public const int ProcessWaitSeconds = 20;

    /// <summary>
    /// Canonical order of the 19 panel steps.
    /// </summary>
    public static readonly string[] OrderedTemplateNames = new[]
    {
        "S1F13_EstablishCommunications",                //  1
        "GSR_ClientConnect",                            //  2
        "RCMD_IM_Initialization",                       //  3
        "GSR_ChangeService_InService",                  //  4
        "RCMD_IM_MaterialExist",                        //  5
        "S7F65_RecipeList_Root",                        //  6
        "S7F65_RecipeList_Folder",                      //  7
        "S7F65_RecipeList_Verify",                      //  8
        "S16F65_Reserve_ProcessJob",                    //  9
        "S16F11_Create_ProcessJob",                     // 10
        "GSR_UpdateSubstrateObject_Load",               // 11
        "XfrCommandRSRecvStart",                        // 12
        "XfrCommandRSSendStart",                        // 13
        "XfrCommandConfirmPresence",                    // 14
        "XfrVerify",                                    // 15
        "GSR_UpdateSubstrateObject_Processed",          // 16
        "XfrCommandRecvStart",                          // 17
        "XfrCommandConfirmAbsence",                     // 18
        "GSR_PJEnd",                                    // 19
    };

    /// <summary>
    /// Indexed by step - 1, so this must keep the same length and order as OrderedTemplateNames; a
    /// shorter array throws IndexOutOfRangeException and a reordered one shows the wrong label.
    /// </summary>
    private static readonly string[] StepLabels = new[]
    {
        "Establish Communications",
        "ClientConnect",
        "IM_Initialization",
        "ChangeService InService",
        "IM_MaterialExist",
        "Recipe list — root (Rattribute=0)",
        "Recipe list — folder (Rattribute=0)",
        "Recipe list — verify recipe (Rattribute=1)",
        "Reserve Process Job",
        "Create Process Job",
        "UpdateSubstrateObject — load (SubstProcState=0)",
        "RSReceiveStart (subsequent wafers)",
        "RSSendStart",
        "RSConfirmPresence",
        "XfrVerify",
        "UpdateSubstrateObject — processed (SubstProcState=2)",
        "RecvStart (unload)",
        "ConfirmAbsence",
        "PJEnd",
    };

    /// <summary>
    /// Parallel to OrderedTemplateNames like StepLabels: steps 1–5 Init, 6–8 Recipe Navigation,
    /// 9–19 Wafer Flow (5 + 3 + 11 = 19 entries).
    /// </summary>
    private static readonly string[] Sections = new[]
    {
        InitSection,
        InitSection,
        InitSection,
        InitSection,
        InitSection,
        RecipeSection,
        RecipeSection,
        RecipeSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
        WaferFlowSection,
    };

    /// <summary>Default Rdirectory / Rattribute for the recipe-list templates.</summary>
    private static readonly Dictionary<string, (string Directory, string Attribute)> RecipeDefaults =
        new Dictionary<string, (string Directory, string Attribute)>(StringComparer.Ordinal)
        {
            // Keys must match the S7F65 names in OrderedTemplateNames exactly, because lookup is
            // ordinal and case-sensitive. Root and folder list with attribute "0"; verify targets
            // the recipe file itself with "1".
            ["S7F65_RecipeList_Root"] = (@"\", "0"),
            ["S7F65_RecipeList_Folder"] = (@"\Engineering", "0"),
            ["S7F65_RecipeList_Verify"] = (@"\Engineering\Recipe.rcp", "1"),
        };

    /// <summary>
    /// 1‑based step for a template — or <b>0</b> when the template is not a panel step
    /// (<see cref="OrderedTemplateNames"/>).
    /// </summary>
    public static int GetStep(string templateName)
    {
        // Linear ordinal scan over 19 names; a null or differently cased name matches nothing.
        for (int i = 0; i < OrderedTemplateNames.Length; i++)
        {
            // If a name were listed twice, the first position wins.
            if (string.Equals(OrderedTemplateNames[i], templateName, StringComparison.Ordinal))
                return i + 1;
        }
        // Not found is 0, not -1, so callers test step > 0 and 1-based steps stay valid array
        // offsets after subtracting one.
        return 0;
    }

    /// <summary>
    /// Step label for a panel step — e.g. <c>Establish Communications</c>, <c>ClientConnect</c> — or
    /// <see cref="string.Empty"/> when the template is not a panel step.
    /// </summary>
    public static string GetStepLabel(string templateName)
    {
        // Example: "GSR_PJEnd" gives step 19 and StepLabels[18], "PJEnd".
        int step = GetStep(templateName);
        return step <= 0 ? string.Empty : StepLabels[step - 1];
    }

    /// <summary>
    /// Section (<see cref="InitSection"/>, <see cref="RecipeSection"/>, <see cref="WaferFlowSection"/>) for a panel step, or
    /// <see cref="string.Empty"/>.
    /// </summary>
    public static string GetSection(string templateName)
    {
        int step = GetStep(templateName);
        return step <= 0 ? string.Empty : Sections[step - 1];
    }

    /// <summary>
    /// Recipe-list defaults for a template; when none exist, returns false with an empty directory
    /// and attribute "0".
    /// </summary>
    public static bool TryGetRecipeDefaults(string templateName, out string rdirectory, out string rattribute)
    {
        // Dictionary lookup throws ArgumentNullException for a null name, so unlike GetStep this
        // needs a non-null templateName.
        if (RecipeDefaults.TryGetValue(templateName, out var defaults))
        {
            rdirectory = defaults.Directory;
            rattribute = defaults.Attribute;
            return true;
        }
        // Both out values are set on the miss path too; "0" matches the attribute used for plain
        // root and folder listings.
        rdirectory = string.Empty;
        rattribute = "0";
        return false;
    }

    /// <summary>
    /// True when <paramref name="templateName"/> is one of the 19 panel steps and should surface in the
    /// <b>E127 Smoke Init</b> panel.
    /// </summary>
    public static bool IsE127PanelTemplate(string templateName) => GetStep(templateName) > 0;

    /// <summary>True when the template is one of the recipe-list steps.</summary>
    public static bool IsRecipeListTemplate(string templateName) => RecipeDefaults.ContainsKey(templateName);

    /// <summary>True when the template belongs to the <see cref="WaferFlowSection"/>.</summary>
    public static bool IsWaferFlowTemplate(string templateName) => GetSection(templateName) == WaferFlowSection;

    /// <summary>SubstrateId in the form <c>{carrierId}.{slotNo:D2}</c> (e.g. AHA5.01).</summary>
    public static string FormatSubstrateId(string carrierId, int slotNo) => $"{carrierId}.{slotNo:D2}";
}
