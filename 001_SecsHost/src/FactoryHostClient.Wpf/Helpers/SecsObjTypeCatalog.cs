namespace FactoryHostClient.Wpf.Helpers;

/// <summary>Common SEMI object type names for S15 transactions.</summary>
public static class SecsObjTypeCatalog
{
    /// <summary>
    /// Default is also the first entry of CommonValues, so renaming it changes both.
    /// </summary>
    public const string Default = "Equipment";

    /// <summary>Frequently used object types (combo box suggestions; free text allowed).</summary>
    public static readonly IReadOnlyList<string> CommonValues = new[]
    {
        Default,
        "Carrier",
        "Substrate",
        "ProcessJob",
        "ControlJob",
        "Recipe",
        "Port",
        "LoadPort",
        "Service"
    };
}
