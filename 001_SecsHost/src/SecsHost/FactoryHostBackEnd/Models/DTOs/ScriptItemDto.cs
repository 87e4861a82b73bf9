using System;

namespace FactoryHostBackEnd.Models;

/// <summary>
/// Data transfer object for ScriptItem entities
/// </summary>
public class ScriptItemDto
{
    public int Id { get; set; }
    public int ScriptId { get; set; }
    public int OrderPosition { get; set; }
    public ScriptItemType Type { get; set; }
    public string? TemplateName { get; set; }
    public string? MessageName { get; set; }
    public int? Stream { get; set; }
    public int? Function { get; set; }
    public int? MessageId { get; set; }
    public int? ChildScriptId { get; set; }
    public int? DelayMs { get; set; }
}
