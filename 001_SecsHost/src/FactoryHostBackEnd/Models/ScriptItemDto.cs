using System;

namespace FactoryHostBackEnd.Models;

/// <summary>
/// Data transfer object for ScriptItem entities (fields beyond the fuller
/// copy in FactoryHostBackEnd/Models/ScriptDto.cs)
/// </summary>
public partial class ScriptItemDto
{
    public int ScriptId { get; set; }
    /// <summary>
    /// Nullable: null means no stream or function was resolved for this item.
    /// </summary>
    public int? Stream { get; set; }
    public int? Function { get; set; }
}
