using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.ViewModels;

/// <summary>
/// What a script import created, and what it skipped or could not resolve.
/// </summary>
public sealed class ScriptImportResult
{
    public List<ScriptDto> CreatedScripts { get; } = new();
    /// <summary>
    /// One readable line per skipped script or unresolved step. Warnings never stop the import.
    /// </summary>
    public List<string> Warnings { get; } = new();
}
