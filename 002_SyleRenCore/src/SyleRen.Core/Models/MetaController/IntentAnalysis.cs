/*
 * Result of intent analysis. ExtractedEntities, Keywords and MatchedPatterns have no initializer,
 * so they are null on a new instance despite their non-nullable types.
 */
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.MetaController;

public class IntentAnalysis
{
    public string Intent { get; set; } = string.Empty;
    public IntentCategory Category { get; set; }
    public string? PrimaryCategory { get; set; }
    public double Confidence { get; set; }
    public Dictionary<string, string> ExtractedEntities { get; set; }
    public List<string> Keywords { get; set; }
    public List<string> MatchedPatterns { get; set; }
    public string? Sentiment { get; set; }
    public ComplexityLevel Complexity { get; set; }
}
