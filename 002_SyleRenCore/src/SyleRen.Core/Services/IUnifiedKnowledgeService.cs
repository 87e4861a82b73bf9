/*
 * Plain result types for a search across several knowledge sources: generic patterns, expert
 * insights, field intelligence, document pages, alarm notes and shift observations.
 * UnifiedKnowledgeResult gathers one list of each kind together with a confidence value and a
 * total count. None of these types contain logic; whatever fills them is responsible for the
 * lists, the confidence and the count.
 */
using Microsoft.Extensions.Logging;
using SyleRen.Core.Services.Interfaces;

namespace SyleRen.Core.Services
{
    /// <summary>
    /// Result from generic pattern database search.
    /// </summary>
    public class GenericPatternResult
    {
        public string? PatternCode { get; set; }
        public string? PatternName { get; set; }
        public string? Description { get; set; }
        public string? Category { get; set; }
        /// <summary>
        /// Null and an empty list are distinct here: null means the value was never set.
        /// </summary>
        public List<string>? Checks { get; set; }
        public List<string>? TroubleshootingSteps { get; set; }
        public int SafetyLevel { get; set; }
        public double SuccessRate { get; set; }
        public int EstimatedMinutes { get; set; }
    }

    /// <summary>
    /// Result from expert insight search.
    /// </summary>
    public class ExpertInsightResult
    {
        public string? EquipmentModel { get; set; }
        public string? SoftwareVersion { get; set; }
        public string? Problem { get; set; }
        public string? Solution { get; set; }
        public string? Criticality { get; set; }
        public string? ContributorName { get; set; }
    }

    /// <summary>
    /// Result from field intelligence search.
    /// </summary>
    public class FieldIntelligenceResult
    {
        public string? EquipmentId { get; set; }
        public string? Problem { get; set; }
        public string? Solution { get; set; }
        public string? Frequency { get; set; }
        public string? OperatorName { get; set; }
    }

    /// <summary>
    /// Result from RAG document search.
    /// </summary>
    public class RagDocumentResult
    {
        public string? SourceFile { get; set; }
        /// <summary>
        /// Left at 0 when the source gives no page.
        /// </summary>
        public int PageNumber { get; set; }
        public string? Content { get; set; }
        public List<string>? ImagePaths { get; set; }
        public double RelevanceScore { get; set; }
    }

    /// <summary>
    /// Result from alarm note search.
    /// </summary>
    public class AlarmNoteResult
    {
        public string? AlarmCode { get; set; }
        public string? Problem { get; set; }
        public string? Resolution { get; set; }
        public bool WasSuccessful { get; set; }
        public int TimeToResolve { get; set; }
        public string? CapturedBy { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue unless the producer sets it.
        /// </summary>
        public DateTime CapturedAt { get; set; }
    }

    /// <summary>
    /// Result from shift observation search.
    /// </summary>
    public class ShiftObservationResult
    {
        public string? EquipmentId { get; set; }
        public string? Observation { get; set; }
        public string? Category { get; set; }
        public string? ActionTaken { get; set; }
        public string? Shift { get; set; }
        /// <summary>
        /// Stays DateTime.MinValue unless the producer sets it.
        /// </summary>
        public DateTime ObservedAt { get; set; }
    }

    /// <summary>
    /// Unified search result combining all knowledge sources.
    /// </summary>
    public class UnifiedKnowledgeResult
    {
        /// <summary>
        /// None of these lists have initializers, so each is null until assigned; reading .Count on
        /// an unset list throws.
        /// </summary>
        public List<GenericPatternResult> GenericPatterns { get; set; }
        public List<ExpertInsightResult> ExpertInsights { get; set; }
        public List<FieldIntelligenceResult> FieldIntelligence { get; set; }
        public List<RagDocumentResult> RagDocuments { get; set; }
        public List<AlarmNoteResult> AlarmNotes { get; set; }
        public List<ShiftObservationResult> ShiftObservations { get; set; }
        public double OverallConfidence { get; set; }
        /// <summary>
        /// Stored rather than computed from the lists, so it matches their combined counts only if
        /// the producer sets it that way.
        /// </summary>
        public int TotalResults { get; set; }
    }
}
