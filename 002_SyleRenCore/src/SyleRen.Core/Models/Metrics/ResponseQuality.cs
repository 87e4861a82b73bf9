/*
 * Quality scores for one response. Each score lies between 0 and 1 except Sentiment, which spans
 * -1 to 1, and the ranges are checked only when data-annotation validation runs.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.Models.Metrics;

public class ResponseQuality
{
    [Range(0d, 1d)]
    public double Relevance { get; set; }
    
    [Range(0d, 1d)]
    public double Coherence { get; set; }
    
    [Range(0d, 1d)]
    public double Accuracy { get; set; }
    
    [Range(0d, 1d)]
    public double Completeness { get; set; }
    
    [Range(0d, 1d)]
    public double Readability { get; set; }
    
    [Range(0d, 1d)]
    public double Toxicity { get; set; }
    
    [Range(0d, 1d)]
    public double Bias { get; set; }
    
    [Range(-1d, 1d)]
    public double Sentiment { get; set; }
    
    [Range(0d, 1d)]
    public double OverallScore { get; set; }
    
    /// <summary>
    /// Defaults to true and is not derived from OverallScore here.
    /// </summary>
    public bool MeetsQualityThreshold { get; set; } = true;
    public string? Notes { get; set; }
}
