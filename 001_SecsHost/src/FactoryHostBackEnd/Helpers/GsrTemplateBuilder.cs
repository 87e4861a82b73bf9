/*
 * Builds the in-memory SECS message templates for the GSR host conversation: nineteen named
 * templates, each with a stream number, a function number and a single root list body whose
 * children give every item's order, data type and label. Public factory methods hand off to a few
 * private shape builders, one per message layout: S14F19 service requests, S2F49 remote commands,
 * S7F65 recipe lists, S16 process jobs, and S4F29 and S4F33 transfer messages. Every node comes
 * from the Body helper. Each call builds new objects, so templates share no state and callers may
 * edit what they receive. CreateAllTemplates gathers every template, and the name arrays at the
 * end list them for a full initialization run and for the wafer flow subset.
 */
using System;
using System.Collections.Generic;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Helpers;

/// <summary>
/// Canonical GSR SECS templates. Each template holds a single root list body.
/// </summary>
public static class GsrTemplateBuilder
{
    /// <summary>
    /// Template names; each is written into exactly one template's Name and repeated in the name
    /// arrays below, so the template list and the name lists stay matched only while both refer to
    /// these constants rather than literal strings.
    /// </summary>
    public const string EstablishCommunicationsTemplateName = "S1F13_EstablishCommunications";
    public const string ClientConnectTemplateName = "GSR_ClientConnect";
    public const string ImInitializationTemplateName = "RCMD_IM_Initialization";
    public const string ChangeServiceInServiceTemplateName = "GSR_ChangeService_InService";
    public const string ImMaterialExistTemplateName = "RCMD_IM_MaterialExist";
    public const string RecipeListRootTemplateName = "S7F65_RecipeList_Root";
    public const string RecipeListFolderTemplateName = "S7F65_RecipeList_Folder";
    public const string RecipeListVerifyTemplateName = "S7F65_RecipeList_Verify";
    public const string ReserveProcessJobTemplateName = "S16F65_Reserve_ProcessJob";
    public const string CreateProcessJobTemplateName = "S16F11_Create_ProcessJob";
    public const string UpdateSubstrateObjectLoadTemplateName = "GSR_UpdateSubstrateObject_Load";
    public const string XfrCommandRsRecvStartTemplateName = "XfrCommandRSRecvStart";
    public const string XfrCommandRsSendStartTemplateName = "XfrCommandRSSendStart";
    public const string XfrCommandConfirmPresenceTemplateName = "XfrCommandConfirmPresence";
    public const string XfrVerifyTemplateName = "XfrVerify";
    public const string UpdateSubstrateObjectProcessedTemplateName = "GSR_UpdateSubstrateObject_Processed";
    public const string XfrCommandRecvStartTemplateName = "XfrCommandRecvStart";
    public const string XfrCommandConfirmAbsenceTemplateName = "XfrCommandConfirmAbsence";
    public const string PjEndTemplateName = "GSR_PJEnd";

    /// <summary>
    /// Returns a new list holding a fresh instance of every template, in the same order as
    /// SmokeInitTemplateNames; its last eleven entries follow the WaferFlowTemplateNames sequence.
    /// </summary>
    public static IReadOnlyList<SECSMessageTemplate> CreateAllTemplates() =>
    [
        CreateEstablishCommunicationsTemplate(),
        CreateClientConnectTemplate(),
        CreateImInitializationTemplate(),
        CreateChangeServiceInServiceTemplate(),
        CreateImMaterialExistTemplate(),
        CreateRecipeListRootTemplate(),
        CreateRecipeListFolderTemplate(),
        CreateRecipeListVerifyTemplate(),
        CreateReserveProcessJobTemplate(),
        CreateCreateProcessJobTemplate(),
        CreateUpdateSubstrateObjectLoadTemplate(),
        CreateXfrCommandRsRecvStartTemplate(),
        CreateXfrCommandRsSendStartTemplate(),
        CreateXfrCommandConfirmPresenceTemplate(),
        CreateXfrVerifyTemplate(),
        CreateUpdateSubstrateObjectProcessedTemplate(),
        CreateXfrCommandRecvStartTemplate(),
        CreateXfrCommandConfirmAbsenceTemplate(),
        CreatePjEndTemplate()
    ];

    /// <summary>
    /// S1F13 carries a root list with no children, so the message body is an empty L[0].
    /// </summary>
    public static SECSMessageTemplate CreateEstablishCommunicationsTemplate() =>
        new()
        {
            Name = EstablishCommunicationsTemplateName,
            StreamNumber = 1,
            FunctionNumber = 13,
            Value =
            [
                Body(0, SecsValueType.L, "Establish Communications (Host: L[0])")
            ]
        };

    /// <summary>
    /// S14F19 service request: four header items at positions 0 to 3, then the service parameter
    /// list at position 4 holding three name/value pairs, each itself an L of two items.
    /// </summary>
    public static SECSMessageTemplate CreateClientConnectTemplate()
    {
        // OrderPosition restarts at 0 inside every list, so it gives an item's place among its
        // siblings, not its place in the whole message.
        var root = Body(0, SecsValueType.L, "GSR_ClientConnect (S14F19 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "DATAID"),
            Body(1, SecsValueType.U4, "OPID"),
            Body(2, SecsValueType.A, "OBJSPEC"),
            Body(3, SecsValueType.A, "SVCNAME"),
            CreateClientConnectServiceParameterList()
        ];

        return new SECSMessageTemplate
        {
            Name = ClientConnectTemplateName,
            StreamNumber = 14,
            FunctionNumber = 19,
            Value = [root]
        };
    }

    /// <summary>
    /// Both RCMD templates share the S2F49 layout from CreateTklRcmdTemplate and differ only in
    /// Name and the root label, which is built from the template name.
    /// </summary>
    public static SECSMessageTemplate CreateImInitializationTemplate() =>
        CreateTklRcmdTemplate(ImInitializationTemplateName, "IM_Initialization");

    public static SECSMessageTemplate CreateImMaterialExistTemplate() =>
        CreateTklRcmdTemplate(ImMaterialExistTemplateName, "IM_MaterialExist");

    /// <summary>
    /// The three recipe list templates have the same S7F65 structure (an ASCII directory and a U1
    /// attribute); only Name and the description in the root label differ.
    /// </summary>
    public static SECSMessageTemplate CreateRecipeListRootTemplate() =>
        CreateS7F65RecipeListTemplate(RecipeListRootTemplateName, "Recipe list — root directory");

    public static SECSMessageTemplate CreateRecipeListFolderTemplate() =>
        CreateS7F65RecipeListTemplate(RecipeListFolderTemplateName, "Recipe list — folder");

    public static SECSMessageTemplate CreateRecipeListVerifyTemplate() =>
        CreateS7F65RecipeListTemplate(RecipeListVerifyTemplateName, "Recipe list — verify recipe");

    private static SECSMessageTemplate CreateS7F65RecipeListTemplate(string templateName, string description)
    {
        // The description gets the message tag appended in parentheses, so each recipe list
        // variant can be told apart by label alone.
        var root = Body(0, SecsValueType.L, description + " (S7F65 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.A, "Rdirectory"),
            Body(1, SecsValueType.U1, "Rattribute")
        ];

        return new SECSMessageTemplate
        {
            Name = templateName,
            StreamNumber = 7,
            FunctionNumber = 65,
            Value = [root]
        };
    }

    /// <summary>
    /// Uses the same S14F19 header as ClientConnect, but the parameter list holds a single pair
    /// whose SPVAL is U1 instead of ASCII.
    /// </summary>
    public static SECSMessageTemplate CreateChangeServiceInServiceTemplate()
    {
        var root = Body(0, SecsValueType.L, "GSR_ChangeService_InService (S14F19 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "DATAID"),
            Body(1, SecsValueType.U4, "OPID"),
            Body(2, SecsValueType.A, "OBJSPEC"),
            Body(3, SecsValueType.A, "SVCNAME"),
            CreateChangeServiceParameterList()
        ];

        return new SECSMessageTemplate
        {
            Name = ChangeServiceInServiceTemplateName,
            StreamNumber = 14,
            FunctionNumber = 19,
            Value = [root]
        };
    }

    /// <summary>
    /// Shared S2F49 shape: DATAID, OBJSPEC, the RCMD string, and a CommandParameters list that this
    /// builder leaves with no children.
    /// </summary>
    private static SECSMessageTemplate CreateTklRcmdTemplate(string templateName, string rcmdLabel)
    {
        // Unlike the other builders, the root label is derived from the template name, not from a
        // separate description.
        var root = Body(0, SecsValueType.L, templateName + " (S2F49 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "DATAID"),
            Body(1, SecsValueType.A, "OBJSPEC"),
            Body(2, SecsValueType.A, "RCMD"),
            Body(3, SecsValueType.L, "CommandParameters")
        ];

        return new SECSMessageTemplate
        {
            Name = templateName,
            StreamNumber = 2,
            FunctionNumber = 49,
            Value = [root]
        };
    }

    /// <summary>
    /// Client connect parameters ClientID, ClientInterfaceVer and ClientType, each with an ASCII
    /// SPVAL; position 4 places the list right after the four S14F19 header items.
    /// </summary>
    private static SECSMessageTemplateBody CreateClientConnectServiceParameterList() =>
        new()
        {
            OrderPosition = 4,
            DataType = SecsValueType.L,
            Label = "ServiceParameterList",
            List =
            [
                ServiceParameterPair(0, "ClientID", SecsValueType.A),
                ServiceParameterPair(1, "ClientInterfaceVer", SecsValueType.A),
                ServiceParameterPair(2, "ClientType", SecsValueType.A)
            ]
        };

    private static SECSMessageTemplateBody CreateChangeServiceParameterList() =>
        new()
        {
            OrderPosition = 4,
            DataType = SecsValueType.L,
            Label = "ServiceParameterList",
            List =
            [
                ServiceParameterPair(0, "ServiceState", SecsValueType.U1)
            ]
        };

    /// <summary>
    /// Builds one service parameter as an L of two children: SPNAME, always ASCII, at 0 and SPVAL
    /// of the given type at 1. The parameter name goes only into the pair's label. For example, (1,
    /// "SubstProcState", U1) gives a list labelled "SP: SubstProcState" at position 1; the template
    /// itself does not put that name into SPNAME.
    /// </summary>
    private static SECSMessageTemplateBody ServiceParameterPair(
        int order,
        string parameterName,
        SecsValueType valueType) =>
        new()
        {
            OrderPosition = order,
            DataType = SecsValueType.L,
            Label = "SP: " + parameterName,
            List =
            [
                Body(0, SecsValueType.A, "SPNAME"),
                Body(1, valueType, "SPVAL")
            ]
        };

    /// <summary>
    /// Reserve and Create share one shell, and the function number is derived from the name prefix
    /// instead of being passed in.
    /// </summary>
    public static SECSMessageTemplate CreateReserveProcessJobTemplate() =>
        CreateS16ProcessJobShellTemplate(ReserveProcessJobTemplateName, "Reserve Process Job (S16F65)");

    public static SECSMessageTemplate CreateCreateProcessJobTemplate() =>
        CreateS16ProcessJobShellTemplate(CreateProcessJobTemplateName, "Create Process Job (S16F11)");

    /// <summary>
    /// Seven-item S16 process job shell: DATAID, PRJOBID, a binary MF, empty lists for material
    /// names, recipe parameters and pause events, and a Boolean PRPROCESSSTART.
    /// </summary>
    private static SECSMessageTemplate CreateS16ProcessJobShellTemplate(
        string templateName,
        string description)
    {
        var root = Body(0, SecsValueType.L, description + " (TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "DATAID"),
            Body(1, SecsValueType.A, "PRJOBID"),
            Body(2, SecsValueType.B, "MF"),
            Body(3, SecsValueType.L, "PRMtlNameList"),
            Body(4, SecsValueType.L, "RecipeParameters"),
            Body(5, SecsValueType.Bool, "PRPROCESSSTART"),
            Body(6, SecsValueType.L, "PRPAUSEEVENT")
        ];

        // FunctionNumber is 65 only when the name begins with "S16F65", compared ordinally and
        // therefore case-sensitively; any other name gets 11. "S16F65_Reserve_ProcessJob" yields
        // 65 and "S16F11_Create_ProcessJob" yields 11, so renaming the reserve constant without
        // that prefix would turn it into function 11.
        return new SECSMessageTemplate
        {
            Name = templateName,
            StreamNumber = 16,
            FunctionNumber = templateName.StartsWith("S16F65", StringComparison.Ordinal) ? (byte)65 : (byte)11,
            Value = [root]
        };
    }

    /// <summary>
    /// The load and processed templates have identical structure; the SubstProcState values 0 and 2
    /// appear only in the label text, not as values set on any body.
    /// </summary>
    public static SECSMessageTemplate CreateUpdateSubstrateObjectLoadTemplate() =>
        CreateUpdateSubstrateObjectTemplate(
            UpdateSubstrateObjectLoadTemplateName,
            "UpdateSubstrateObject — load (SubstProcState=0)");

    public static SECSMessageTemplate CreateUpdateSubstrateObjectProcessedTemplate() =>
        CreateUpdateSubstrateObjectTemplate(
            UpdateSubstrateObjectProcessedTemplateName,
            "UpdateSubstrateObject — processed (SubstProcState=2)");

    /// <summary>
    /// Shared S14F19 layout for substrate updates, with the nine-pair parameter list at position 4
    /// after the usual four header items.
    /// </summary>
    private static SECSMessageTemplate CreateUpdateSubstrateObjectTemplate(
        string templateName,
        string description)
    {
        var root = Body(0, SecsValueType.L, description + " (S14F19 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "DATAID"),
            Body(1, SecsValueType.U4, "OPID"),
            Body(2, SecsValueType.A, "OBJSPEC"),
            Body(3, SecsValueType.A, "SVCNAME"),
            CreateUpdateSubstrateObjectServiceParameterList()
        ];

        return new SECSMessageTemplate
        {
            Name = templateName,
            StreamNumber = 14,
            FunctionNumber = 19,
            Value = [root]
        };
    }

    /// <summary>
    /// Nine pairs at positions 0 to 8; SubstProcState and SlotNo take U1 values, and all the others
    /// are ASCII.
    /// </summary>
    private static SECSMessageTemplateBody CreateUpdateSubstrateObjectServiceParameterList() =>
        new()
        {
            OrderPosition = 4,
            DataType = SecsValueType.L,
            Label = "ServiceParameterList",
            List =
            [
                ServiceParameterPair(0, "SubstrateID", SecsValueType.A),
                ServiceParameterPair(1, "SubstProcState", SecsValueType.U1),
                ServiceParameterPair(2, "SubstSource", SecsValueType.A),
                ServiceParameterPair(3, "CarrierID", SecsValueType.A),
                ServiceParameterPair(4, "SlotNo", SecsValueType.U1),
                ServiceParameterPair(5, "ProcessJobID", SecsValueType.A),
                ServiceParameterPair(6, "ControlJobID", SecsValueType.A),
                ServiceParameterPair(7, "LotName", SecsValueType.A),
                ServiceParameterPair(8, "IMM_ID", SecsValueType.A)
            ]
        };

    /// <summary>
    /// PJ end notice with the same S14F19 header, followed by four ASCII service parameters.
    /// </summary>
    public static SECSMessageTemplate CreatePjEndTemplate()
    {
        var root = Body(0, SecsValueType.L, "GSR_PJEnd (S14F19 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "DATAID"),
            Body(1, SecsValueType.U4, "OPID"),
            Body(2, SecsValueType.A, "OBJSPEC"),
            Body(3, SecsValueType.A, "SVCNAME"),
            CreatePjEndServiceParameterList()
        ];

        return new SECSMessageTemplate
        {
            Name = PjEndTemplateName,
            StreamNumber = 14,
            FunctionNumber = 19,
            Value = [root]
        };
    }

    private static SECSMessageTemplateBody CreatePjEndServiceParameterList() =>
        new()
        {
            OrderPosition = 4,
            DataType = SecsValueType.L,
            Label = "ServiceParameterList",
            List =
            [
                ServiceParameterPair(0, "LotName", SecsValueType.A),
                ServiceParameterPair(1, "JobName", SecsValueType.A),
                ServiceParameterPair(2, "ProcessJobID", SecsValueType.A),
                ServiceParameterPair(3, "TransferInformation", SecsValueType.A)
            ]
        };

    /// <summary>
    /// All five transfer commands use the S4F29 layout from CreateXfrCommandTemplate and differ
    /// only in Name and the root label, which comes from the template name.
    /// </summary>
    public static SECSMessageTemplate CreateXfrCommandRsRecvStartTemplate() =>
        CreateXfrCommandTemplate(XfrCommandRsRecvStartTemplateName, "RSReceiveStart");

    public static SECSMessageTemplate CreateXfrCommandRsSendStartTemplate() =>
        CreateXfrCommandTemplate(XfrCommandRsSendStartTemplateName, "RSSendStart");

    public static SECSMessageTemplate CreateXfrCommandConfirmPresenceTemplate() =>
        CreateXfrCommandTemplate(XfrCommandConfirmPresenceTemplateName, "RSConfirmPresence");

    public static SECSMessageTemplate CreateXfrCommandRecvStartTemplate() =>
        CreateXfrCommandTemplate(XfrCommandRecvStartTemplateName, "RecvStart");

    public static SECSMessageTemplate CreateXfrCommandConfirmAbsenceTemplate() =>
        CreateXfrCommandTemplate(XfrCommandConfirmAbsenceTemplateName, "ConfirmAbsence");

    /// <summary>
    /// S4F29 shape: TRLINK and MCINDEX as U4, the ASCII HOCMDNAME, and the command parameter list
    /// at position 3.
    /// </summary>
    private static SECSMessageTemplate CreateXfrCommandTemplate(
        string templateName,
        string xfrCommandName)
    {
        var root = Body(0, SecsValueType.L, templateName + " (S4F29 TKL/Lithius)");
        root.List =
        [
            Body(0, SecsValueType.U4, "TRLINK"),
            Body(1, SecsValueType.U4, "MCINDEX"),
            Body(2, SecsValueType.A, "HOCMDNAME"),
            CreateXfrCommandParameterList()
        ];

        return new SECSMessageTemplate
        {
            Name = templateName,
            StreamNumber = 4,
            FunctionNumber = 29,
            Value = [root]
        };
    }

    /// <summary>
    /// Builds CommandParameters at position 3 holding a single pair of ASCII CPNAME and CPVAL. A
    /// fresh instance per call keeps the five transfer templates from sharing one list object.
    /// </summary>
    private static SECSMessageTemplateBody CreateXfrCommandParameterList()
    {
        var parameterList = Body(3, SecsValueType.L, "CommandParameters");
        var parameterPair = Body(0, SecsValueType.L, "XfrCommandName pair");
        parameterPair.List =
        [
            Body(0, SecsValueType.A, "CPNAME"),
            Body(1, SecsValueType.A, "CPVAL")
        ];
        parameterList.List = [parameterPair];
        return parameterList;
    }

    /// <summary>
    /// S4F33 verify message: TRLINK at 0, then an XfrStatus list at 1 holding a Boolean HOACK and
    /// an ErrorList with no children.
    /// </summary>
    public static SECSMessageTemplate CreateXfrVerifyTemplate()
    {
        var root = Body(0, SecsValueType.L, "XfrVerify (S4F33 TKL/Lithius)");
        var xfrStatus = Body(1, SecsValueType.L, "XfrStatus");
        xfrStatus.List =
        [
            Body(0, SecsValueType.Bool, "HOACK"),
            Body(1, SecsValueType.L, "ErrorList")
        ];
        root.List =
        [
            Body(0, SecsValueType.U4, "TRLINK"),
            xfrStatus
        ];

        return new SECSMessageTemplate
        {
            Name = XfrVerifyTemplateName,
            StreamNumber = 4,
            FunctionNumber = 33,
            Value = [root]
        };
    }

    /// <summary>
    /// Creates a node with only position, type and label set. Callers assign List afterwards when
    /// the node needs children, as every root builder does.
    /// </summary>
    private static SECSMessageTemplateBody Body(
        int order,
        SecsValueType dataType,
        string label) =>
        new()
        {
            OrderPosition = order,
            DataType = dataType,
            Label = label
        };

    /// <summary>
    /// Eleven names for the wafer flow, from reserving the process job through PJEnd, in the same
    /// order as the tail of CreateAllTemplates.
    /// </summary>
    public static readonly string[] WaferFlowTemplateNames =
    [
        ReserveProcessJobTemplateName,
        CreateProcessJobTemplateName,
        UpdateSubstrateObjectLoadTemplateName,
        XfrCommandRsRecvStartTemplateName,
        XfrCommandRsSendStartTemplateName,
        XfrCommandConfirmPresenceTemplateName,
        XfrVerifyTemplateName,
        UpdateSubstrateObjectProcessedTemplateName,
        XfrCommandRecvStartTemplateName,
        XfrCommandConfirmAbsenceTemplateName,
        PjEndTemplateName
    ];

    /// <summary>
    /// All nineteen names in CreateAllTemplates order. GsrTemplateNames below refers to this same
    /// array instance, so replacing an element through either field changes both.
    /// </summary>
    public static readonly string[] SmokeInitTemplateNames =
    [
        EstablishCommunicationsTemplateName,
        ClientConnectTemplateName,
        ImInitializationTemplateName,
        ChangeServiceInServiceTemplateName,
        ImMaterialExistTemplateName,
        RecipeListRootTemplateName,
        RecipeListFolderTemplateName,
        RecipeListVerifyTemplateName,
        ReserveProcessJobTemplateName,
        CreateProcessJobTemplateName,
        UpdateSubstrateObjectLoadTemplateName,
        XfrCommandRsRecvStartTemplateName,
        XfrCommandRsSendStartTemplateName,
        XfrCommandConfirmPresenceTemplateName,
        XfrVerifyTemplateName,
        UpdateSubstrateObjectProcessedTemplateName,
        XfrCommandRecvStartTemplateName,
        XfrCommandConfirmAbsenceTemplateName,
        PjEndTemplateName
    ];

    /// <summary>Alias for the smoke-init template names.</summary>
    public static readonly string[] GsrTemplateNames = SmokeInitTemplateNames;
}
