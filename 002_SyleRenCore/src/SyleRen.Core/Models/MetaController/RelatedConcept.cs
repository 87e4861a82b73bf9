/*
 * An explained term with short and full answers, its source page and document, a confidence, and
 * optional images and occurrences in an answer.
 */
namespace SyleRen.Core.Models.MetaController;

public class RelatedConcept
{
    public string Term { get; set; } = string.Empty;
    public string ShortAnswer { get; set; } = string.Empty;
    public string FullAnswer { get; set; } = string.Empty;
    public string? SourcePage { get; set; }
    public string? SourceDocument { get; set; }
    public double Confidence { get; set; }
    public List<ImageInfo>? Images { get; set; }
    public List<TermOccurrence>? OccurrencesInAnswer { get; set; }
}
