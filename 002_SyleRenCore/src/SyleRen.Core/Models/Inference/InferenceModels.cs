/*
 * Defines the request and response shapes used for AI inference: alarm assistance, process
 * classification and assistance, procedure generation, chat, knowledge search, and the general
 * InferenceRequest and ModelResponse pair with their nested parts. The types carry no behavior
 * except three computed properties on ModelResponse, and every other member is a plain settable
 * property. Most request types generate their own RequestId and timestamp when constructed, while
 * responses start with empty strings. Matching a response to its request by RequestId therefore
 * depends on the producer copying the value across. The data annotations are only enforced when a
 * validator runs over an object, never on assignment.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using System.Text.Json.Serialization;
using SyleRen.Core.Enums;
using SyleRen.Core.Models.MetaController;

namespace SyleRen.Core.Models.Inference
{
    // AI Model Inference Models

    /// <summary>
    /// Result of feedback processing
    /// </summary>
    public class FeedbackProcessingResult
    {
        /// <summary>
        /// Success and ProcessedSuccessfully are independent booleans, and so are ProcessedAt and
        /// ProcessingTimestamp. Nothing here keeps either pair in step, so a producer that sets
        /// only one member leaves the other at false or DateTime.MinValue.
        /// </summary>
        public bool Success { get; set; }
        public bool RequiresHumanReview { get; set; }
        public string? EscalationReason { get; set; }
        public string RequestId { get; set; } = "";
        public DateTime ProcessedAt { get; set; }
        public bool ProcessedSuccessfully { get; set; }
        public string ProcessingStatus { get; set; } = "";
        public DateTime ProcessingTimestamp { get; set; }
        /// <summary>
        /// ActionsTriggered and NextActions start as empty lists rather than null, so consumers can
        /// enumerate them without a null check even when nothing was added.
        /// </summary>
        public List<string> ActionsTriggered { get; set; } = new List<string>();
        public string FeedbackType { get; set; } = "";
        public List<string> NextActions { get; set; } = new List<string>();
    }

    /// <summary>
    /// Request for alarm assistance analysis
    /// </summary>
    public class AlarmAssistanceRequest
    {
        /// <summary>
        /// A fresh GUID string is generated for every constructed instance, including one a
        /// deserializer builds before assigning fields. A payload that carries RequestId overwrites
        /// it, while one that omits it keeps the generated value.
        /// </summary>
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        public string EquipmentId { get; set; } = "";
        public string AlarmId { get; set; } = "";
        public string AlarmMessage { get; set; } = "";
        public AlertSeverity Severity { get; set; } = AlertSeverity.Medium;
        /// <summary>
        /// DateTime.UtcNow is read at construction, so unless a caller sets this from the alarm
        /// source, it records when the object was built rather than when the alarm occurred.
        /// </summary>
        public DateTime AlarmTimestamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// When System.Text.Json deserializes a Dictionary&lt;string, object&gt;, the values arrive
        /// as JsonElement instead of their original CLR types. This applies to every object-valued
        /// dictionary in this file.
        /// </summary>
        public Dictionary<string, object>? AlarmData { get; set; }
    }

    /// <summary>
    /// Response for alarm assistance analysis
    /// </summary>
    public class AlarmAssistanceResponse
    {
        public string RequestId { get; set; } = "";
        public string AlarmAnalysis { get; set; } = "";
        public List<string> RecommendedActions { get; set; } = new List<string>();
        public AlertSeverity RecommendedSeverity { get; set; } = AlertSeverity.Medium;
        /// <summary>
        /// Unlike the ranged scores on ModelResponse, AnalysisConfidence has no Range attribute, so
        /// validation accepts any double. It defaults to 0.
        /// </summary>
        public double AnalysisConfidence { get; set; }
    }

    /// <summary>
    /// Technical entity extracted from text
    /// </summary>
    public class TechnicalEntity
    {
        public string Text { get; set; } = "";
        public string EntityType { get; set; } = "";
        public string Category { get; set; } = "";
        public double Confidence { get; set; }
        public Dictionary<string, string>? Attributes { get; set; }
        /// <summary>
        /// StartPosition and Length are both nullable, so an entity can be reported without either
        /// one. Nothing here checks that they are set together or that they fit within Text.
        /// </summary>
        public int? StartPosition { get; set; }
        public int? Length { get; set; }
    }

    /// <summary>
    /// Model status information
    /// </summary>
    public class ModelStatus
    {
        public bool IsLoaded { get; set; }
        public string Version { get; set; } = "";
        public DateTime LastUsed { get; set; }
        /// <summary>
        /// This MemoryUsage is an int, but ResourceStatus.MemoryUsage is a long. Copying the long
        /// value into this property needs an explicit cast, which can truncate large values.
        /// </summary>
        public int MemoryUsage { get; set; }
    }

    /// <summary>
    /// Resource status information
    /// </summary>
    public class ResourceStatus
    {
        public double CpuUsage { get; set; }
        public long MemoryUsage { get; set; }
        public double DiskUsage { get; set; }
        public bool IsHealthy { get; set; }
    }

    /// <summary>
    /// Cache status information
    /// </summary>
    public class CacheStatus
    {
        public int EntryCount { get; set; }
        /// <summary>
        /// HitRate has no Range attribute and is stored as given. It is not derived from EntryCount
        /// or from any counters.
        /// </summary>
        public double HitRate { get; set; }
        public bool IsHealthy { get; set; }
    }

    /// <summary>
    /// Process-level classification response
    /// </summary>
    public class ProcessClassificationResponse
    {
        public string RequestId { get; set; } = "";
        public string ClassificationCategory { get; set; } = "";
        public double Confidence { get; set; }
        public List<string> RecommendedActions { get; set; } = new List<string>();
        /// <summary>
        /// ProcessingTime is a TimeSpan here, whereas ProcessAssistanceResponse carries
        /// ProcessingTimeMs as a long count.
        /// </summary>
        public TimeSpan ProcessingTime { get; set; }
    }

    /// <summary>
    /// Procedure generation response
    /// </summary>
    public class ProcedureGenerationResponse
    {
        public string RequestId { get; set; } = "";
        public string GeneratedProcedure { get; set; } = "";
        public string ProcedureType { get; set; } = "";
        public List<string> SafetyWarnings { get; set; } = new List<string>();
        public TimeSpan ProcessingTime { get; set; }
    }

    /// <summary>
    /// Validation test result
    /// </summary>
    public class ValidationTestResult
    {
        public string TestCaseId { get; set; } = "";
        public string TestName { get; set; } = "";
        public bool Passed { get; set; }
        public double Score { get; set; }
        public string ActualOutput { get; set; } = "";
        public string ExpectedOutput { get; set; } = "";
        public string? FailureReason { get; set; }
        public TimeSpan ExecutionTime { get; set; }
        /// <summary>
        /// Metrics starts as an empty dictionary, so test code can add entries without allocating
        /// one first.
        /// </summary>
        public Dictionary<string, object> Metrics { get; set; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// RequiredAttribute rejects empty and whitespace-only strings by default. That means the ""
    /// defaults of ToolId, EquipmentId and ProblemDescription fail validation until real values are
    /// supplied, for example when Validator or ASP.NET Core model binding checks the object.
    /// </summary>
    public class ProcessAssistanceRequest
    {
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        [Required]
        public string ToolId { get; set; } = "";
        [Required]
        public string EquipmentId { get; set; } = "";
        public string? ProcessType { get; set; }
        public string? EquipmentType { get; set; }
        public string? ProblemCategory { get; set; }
        /// <summary>
        /// StringLength(5000) sets only a maximum: a 5000-character description passes and a
        /// 5001-character one fails. Minimum length comes only from Required.
        /// </summary>
        [Required]
        [StringLength(5000)]
        public string ProblemDescription { get; set; } = "";
        public DateTime? ProblemStartTime { get; set; }
        public Dictionary<string, object>? CurrentParameters { get; set; }
        public List<string>? RecentAlarms { get; set; }
        public List<string>? RecentChanges { get; set; }
        public string? OperatorComments { get; set; }
        /// <summary>
        /// Being nullable, SuggestedPriority can express "no suggestion", as distinct from any
        /// explicit RequestPriority value.
        /// </summary>
        public RequestPriority? SuggestedPriority { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// OperatorSkillLevel and UrgencyLevel are free strings defaulting to "intermediate" and
        /// "medium". StringLength(125) bounds their length but not their content, so any other word
        /// passes validation.
        /// </summary>
        [Required]
        [StringLength(125)]
        public string OperatorSkillLevel { get; set; } = "intermediate";
        [Required]
        [StringLength(125)]
        public string UrgencyLevel { get; set; } = "medium";
        public Dictionary<string, object>? Context { get; set; }
    }

    /// <summary>
    /// Apart from the empty-list defaults, every member of this response starts at its type
    /// default: ExpectedResolutionTime and ProcessedAt are zero and DateTime.MinValue until a
    /// producer fills them.
    /// </summary>
    public class ProcessAssistanceResponse
    {
        public string RequestId { get; set; } = "";
        public string ProcessType { get; set; } = "";
        public string EquipmentId { get; set; } = "";
        public string ProblemSummary { get; set; } = "";
        public List<string> RootCauseAnalysis { get; set; } = new List<string>();
        /// <summary>
        /// RecommendedActions holds structured RecommendedAction objects, while
        /// AlarmAssistanceResponse and ProcessClassificationResponse keep their recommendations as
        /// plain strings.
        /// </summary>
        public List<RecommendedAction> RecommendedActions { get; set; } = new List<RecommendedAction>();
        public List<string> SafetyConsiderations { get; set; } = new List<string>();
        public string? EscalationCriteria { get; set; }
        public TimeSpan ExpectedResolutionTime { get; set; }
        public double ConfidenceLevel { get; set; }
        public List<string>? RelatedDocuments { get; set; }
        public DateTime ProcessedAt { get; set; }
        /// <summary>
        /// ProcessingTimeMs is a count of milliseconds held as a long, not a TimeSpan.
        /// </summary>
        public long ProcessingTimeMs { get; set; }
    }

    /// <summary>
    /// Priority and RequiredSkillLevel are strings rather than enums, so nothing constrains their
    /// values. The same type is reused for ChatResponse.SuggestedActions.
    /// </summary>
    public class RecommendedAction
    {
        public string ActionType { get; set; } = "";
        public string Description { get; set; } = "";
        public string DetailedInstructions { get; set; } = "";
        public string Priority { get; set; } = "";
        public TimeSpan EstimatedDuration { get; set; }
        public List<string> RequiredTools { get; set; } = new List<string>();
        public List<string> RequiredSkills { get; set; } = new List<string>();
        public string RequiredSkillLevel { get; set; } = "";
        public List<string> SafetyWarnings { get; set; } = new List<string>();
        public string? ExpectedOutcome { get; set; }
        public Dictionary<string, object>? Parameters { get; set; }
    }

    /// <summary>
    /// Request for process-level issue classification
    /// </summary>
    public class ProcessClassificationRequest
    {
        /// <summary>
        /// IssueDescription is the only Required member here. ToolId and EquipmentId carry no
        /// attribute, unlike ProcessAssistanceRequest, so empty identifiers pass validation.
        /// </summary>
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        public string ToolId { get; set; } = "";
        public string EquipmentId { get; set; } = "";
        public string? ProcessType { get; set; }
        public string? EquipmentType { get; set; }
        [Required]
        public string IssueDescription { get; set; } = "";
        public string? IssueCategory { get; set; }
        public DateTime? IssueStartTime { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Severity is a nullable string in this request, while AlarmAssistanceRequest uses the
        /// AlertSeverity enum. Values are not converted between the two forms here.
        /// </summary>
        public string? Severity { get; set; }
        public Dictionary<string, object>? EquipmentState { get; set; }
        public List<string>? Symptoms { get; set; }
        public List<string>? AffectedSystems { get; set; }
        public Dictionary<string, object>? Context { get; set; }
    }

    /// <summary>
    /// Process-level issue classification response
    /// </summary>
    public class ProcessIssueClassification
    {
        public string RequestId { get; set; } = "";
        public string ProcessType { get; set; } = "";
        public string IssueCategory { get; set; } = "";
        public string IssueSubcategory { get; set; } = "";
        public string Severity { get; set; } = "";
        public string ImpactAssessment { get; set; } = "";
        /// <summary>
        /// Priority is a non-nullable enum, so a classification that never sets it holds the enum's
        /// zero value.
        /// </summary>
        public ProcessPriority Priority { get; set; }
        public TimeSpan RecommendedResponseTime { get; set; }
        public double ClassificationConfidence { get; set; }
        public string EscalationCriteria { get; set; } = "";
        public DateTime ClassifiedAt { get; set; }
        /// <summary>
        /// TechnicalEntities starts empty, so a classification with no extracted entities
        /// serializes an empty array rather than null.
        /// </summary>
        public List<TechnicalEntity> TechnicalEntities { get; set; } = new List<TechnicalEntity>();
    }

    /// <summary>
    /// Request for troubleshooting procedure generation
    /// </summary>
    public class ProcedureGenerationRequest
    {
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        public string ToolId { get; set; } = "";
        public string EquipmentId { get; set; } = "";
        public string? ProcessType { get; set; }
        public string? EquipmentType { get; set; }
        [Required]
        public string ProblemDescription { get; set; } = "";
        /// <summary>
        /// ProcedureType defaults to an empty string with no attribute. OperatorSkillLevel defaults
        /// to "intermediate" but, unlike in ProcessAssistanceRequest, has no length bound.
        /// </summary>
        public string ProcedureType { get; set; } = "";
        public string OperatorSkillLevel { get; set; } = "intermediate";
        /// <summary>
        /// A null TimeConstraint means no time limit was given. It has no default value.
        /// </summary>
        public TimeSpan? TimeConstraint { get; set; }
        public List<string> AvailableTools { get; set; } = new List<string>();
        public string? PreferredApproach { get; set; }
        /// <summary>
        /// IncludeSafetyChecks defaults to true. A JSON payload that omits the field therefore
        /// keeps safety checks on, and opting out needs an explicit false.
        /// </summary>
        public bool IncludeSafetyChecks { get; set; } = true;
        public Dictionary<string, object>? Constraints { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public Dictionary<string, object>? Context { get; set; }
    }

    /// <summary>
    /// Troubleshooting procedure response
    /// </summary>
    public class TroubleshootingProcedure
    {
        public string ProcedureId { get; set; } = "";
        public string Title { get; set; } = "";
        public string Description { get; set; } = "";
        public string ProcedureType { get; set; } = "";
        public string ProcessType { get; set; } = "";
        public string EquipmentType { get; set; } = "";
        /// <summary>
        /// EstimatedDuration is stored, not computed from Steps, so it can disagree with the steps
        /// it summarizes.
        /// </summary>
        public TimeSpan EstimatedDuration { get; set; }
        public List<ProcedureStep> Steps { get; set; } = new List<ProcedureStep>();
        public List<string> Prerequisites { get; set; } = new List<string>();
        public List<string> RequiredTools { get; set; } = new List<string>();
        public List<string> SafetyWarnings { get; set; } = new List<string>();
        public string SkillLevelRequired { get; set; } = "";
        public List<string> DocumentationLinks { get; set; } = new List<string>();
        public string EscalationCriteria { get; set; } = "";
        public DateTime GeneratedAt { get; set; }
        public string GeneratedBy { get; set; } = "";
    }

    /// <summary>
    /// Decision point in troubleshooting procedure
    /// </summary>
    public class DecisionPoint
    {
        public string Condition { get; set; } = "";
        public string ActionIfTrue { get; set; } = "";
        public string ActionIfFalse { get; set; } = "";
        /// <summary>
        /// Both step targets are nullable ints. Nothing here checks that a non-null value refers to
        /// an existing entry in a procedure's Steps.
        /// </summary>
        public int? NextStepIfTrue { get; set; }
        public int? NextStepIfFalse { get; set; }
    }

    /// <summary>
    /// Request for chat-based assistance
    /// </summary>
    public class ChatRequest
    {
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        public string ToolId { get; set; } = "";
        public string EquipmentId { get; set; } = "";
        [Required]
        public string Message { get; set; } = "";
        public string? ConversationId { get; set; }
        public string? ProcessType { get; set; }
        public string? EquipmentType { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// ConversationHistory is null when no prior turns are sent, which differs from an empty
        /// list, so readers must handle both.
        /// </summary>
        public List<ConversationMessage>? ConversationHistory { get; set; }
        public string? Intent { get; set; }
        public Dictionary<string, object>? SessionData { get; set; }
        public Dictionary<string, object>? Context { get; set; }
    }

    /// <summary>
    /// Chat-based assistance response
    /// </summary>
    public class ChatResponse
    {
        public string RequestId { get; set; } = "";
        public string Response { get; set; } = "";
        public string? Intent { get; set; }
        public double ConfidenceScore { get; set; }
        public List<RecommendedAction>? SuggestedActions { get; set; }
        public List<string> SuggestedFollowUps { get; set; } = new List<string>();
        public List<string>? RelatedTopics { get; set; }
        public DateTime GeneratedAt { get; set; }
        /// <summary>
        /// RequiresHumanEscalation defaults to false, so a response escalates only when its
        /// producer sets this explicitly.
        /// </summary>
        public bool RequiresHumanEscalation { get; set; }
    }

    /// <summary>
    /// Request for knowledge search
    /// </summary>
    public class KnowledgeSearchRequest
    {
        public string RequestId { get; set; } = Guid.NewGuid().ToString();
        public string ToolId { get; set; } = "";
        public string EquipmentId { get; set; } = "";
        [Required]
        public string Query { get; set; } = "";
        public string? ProcessType { get; set; }
        public string? EquipmentType { get; set; }
        public List<string>? DocumentTypes { get; set; }
        /// <summary>
        /// MaxResults defaults to 10 and MinRelevanceScore to 0.5. Neither has a Range attribute,
        /// so zero, negative or over-one values pass validation.
        /// </summary>
        public int MaxResults { get; set; } = 10;
        public double MinRelevanceScore { get; set; } = 0.5;
        public List<string>? ProcessFilters { get; set; }
        public List<string>? EquipmentFilters { get; set; }
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public Dictionary<string, object>? Context { get; set; }
    }

    /// <summary>
    /// Knowledge search results
    /// </summary>
    public class KnowledgeSearchResults
    {
        public string RequestId { get; set; } = "";
        public string Query { get; set; } = "";
        /// <summary>
        /// TotalResults is set independently of Documents, so it need not equal Documents.Count.
        /// </summary>
        public int TotalResults { get; set; }
        public List<KnowledgeDocument> Documents { get; set; } = new List<KnowledgeDocument>();
        public List<string> SuggestedQueries { get; set; } = new List<string>();
        public TimeSpan SearchTime { get; set; }
    }

    /// <summary>
    /// Knowledge document search result
    /// </summary>
    public class KnowledgeDocument
    {
        public string DocumentId { get; set; } = "";
        public string Title { get; set; } = "";
        public string Summary { get; set; } = "";
        public string DocumentType { get; set; } = "";
        public double RelevanceScore { get; set; }
        public List<string> HighlightedSections { get; set; } = new List<string>();
        public string Source { get; set; } = "";
        public DateTime LastUpdated { get; set; }
        public Dictionary<string, object>? Metadata { get; set; }
    }

    /// <summary>
    /// Unlike the task-specific requests, RequestId here is nullable with no generated default, so
    /// it stays null unless a caller sets it.
    /// </summary>
    public class InferenceRequest
    {
        public string? RequestId { get; set; }
        public string? DeploymentId { get; set; }
        public string? ModelId { get; set; }
        
        /// <summary>
        /// Prompt must be non-empty and at most 10,000 characters. A 10,001-character prompt fails
        /// validation with the error message given in the attribute.
        /// </summary>
        [Required]
        [StringLength(10000, ErrorMessage = "Prompt cannot exceed 10,000 characters")]
        public string Prompt { get; set; } = "";
        
        public string UserId { get; set; } = "";
        public string? SessionId { get; set; }
        
        public string? Domain { get; set; }
        
        /// <summary>
        /// These sampling settings are nullable with defaults. RangeAttribute treats null as valid,
        /// so an explicit null passes, and its bounds are inclusive: Temperature 2.0 passes, 2.5
        /// fails.
        /// </summary>
        [Range(1, 4096)]
        public int? MaxTokens { get; set; } = 512;
        
        [Range(0.0, 2.0)]
        public double? Temperature { get; set; } = 0.7;
        
        [Range(0.0, 1.0)]
        public double? TopP { get; set; } = 0.9;
        
        [Range(1, 100)]
        public int? TopK { get; set; } = 40;
        
        [Range(0.1, 2.0)]
        public double? RepetitionPenalty { get; set; } = 1.1;
        
        public List<string>? StopSequences { get; set; }
        /// <summary>
        /// Stream defaults to false, so a caller gets a streamed reply only by requesting one.
        /// </summary>
        public bool Stream { get; set; } = false;
        public RequestPriority Priority { get; set; } = RequestPriority.Normal;
        public TimeSpan? Timeout { get; set; }
        
        /// <summary>
        /// ContextWindow has no default, so it stays null and passes validation unless set. A value
        /// of 256 fails the 512 lower bound.
        /// </summary>
        [Range(512, 32768)]
        public int? ContextWindow { get; set; }
        
        public Dictionary<string, object>? Parameters { get; set; }
        public Dictionary<string, object>? Metadata { get; set; }
        
        // A/B Testing
        public string? ABTestVariant { get; set; }
        
        // Response formatting
        public ResponseFormat? Format { get; set; }
        
        // Conversation context
        public List<ConversationMessage>? ConversationHistory { get; set; }
        
        // Safety and compliance
        public bool EnableSafetyFilter { get; set; } = true;
        /// <summary>
        /// Both safety switches default to true, so a payload that omits them keeps filtering and
        /// moderation enabled.
        /// </summary>
        public bool EnableContentModeration { get; set; } = true;
        
        // Tool integration
        public List<ToolDefinition>? AvailableTools { get; set; }
        
        // Semiconductor-specific
        public string? SystemPrompt { get; set; }
        /// <summary>
        /// IncludeMetrics defaults to false, so metrics are requested only when a caller asks for
        /// them.
        /// </summary>
        public bool IncludeMetrics { get; set; } = false;
        public string? Location { get; set; }
        public string? ClientApplication { get; set; }
        public string? ClientVersion { get; set; }
    }

    /// <summary>
    /// Status defaults to Completed and Error to null, so a freshly constructed response already
    /// reports IsSuccessful as true before anything else is filled in.
    /// </summary>
    public class ModelResponse
    {
        [Required]
        public string Response { get; set; } = "";
        
        public string? RequestId { get; set; }
        public string? DeploymentId { get; set; }
        
        [JsonIgnore]
        public int TotalTokens => InputTokens + TokensGenerated;
        public int TokensGenerated { get; set; }
        public int InputTokens { get; set; }
        
        /// <summary>
        /// ProcessingTime defaults to zero, which makes TokensPerSecond report 0 until a real
        /// duration is set.
        /// </summary>
        public TimeSpan ProcessingTime { get; set; } = TimeSpan.Zero;
        public string ModelVersion { get; set; } = "";
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public InferenceStatus Status { get; set; } = InferenceStatus.Completed;
        
        /// <summary>
        /// ConfidenceScore is declared within 0 to 1 and starts at 0. The bound is only checked
        /// when validation runs.
        /// </summary>
        [Range(0.0, 1.0)]
        public double ConfidenceScore { get; set; } = 0.0;
        
        public ErrorInfo? Error { get; set; }
        
        // Quality metrics
        public ResponseQualityAssessment? Quality { get; set; }
        
        // Safety assessment
        public SafetyAssessment? Safety { get; set; }
        
        // Usage statistics
        public UsageStatistics? Usage { get; set; }
        
        // Alternative responses
        public List<string>? Alternatives { get; set; }
        
        // Tool calls made during inference
        public List<ToolCall>? ToolCalls { get; set; }
        
        // Citations and sources
        public List<Citation>? Citations { get; set; }
        
        // Additional metadata
        public Dictionary<string, object>? Metadata { get; set; }
        
        // Rate limiting information
        public RateLimitInfo? RateLimit { get; set; }

        /// <summary>
        /// Dividing the int TokensGenerated by a double yields a double, so 200 tokens over 4
        /// seconds gives exactly 50. The zero check returns 0 instead of dividing by zero, and
        /// JsonIgnore keeps the value out of serialized output.
        /// </summary>
        [JsonIgnore]
        public double TokensPerSecond => 
            ProcessingTime.TotalSeconds > 0 ? TokensGenerated / ProcessingTime.TotalSeconds : 0;

        /// <summary>
        /// Both conditions must hold: a Completed status with a non-null Error yields false, and so
        /// does any other status even when Error is null.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccessful => Status == InferenceStatus.Completed && Error == null;
    }

    public class ResponseFormat
    {
        /// <summary>
        /// Defaults describe plain English text with no reasoning, confidence or structure, and no
        /// length cap.
        /// </summary>
        public string Type { get; set; } = "text";
        public string Language { get; set; } = "en";
        public bool IncludeReasoning { get; set; } = false;
        public bool IncludeConfidence { get; set; } = false;
        public bool Structured { get; set; } = false;
        public int? MaxLength { get; set; }
        public string? Tone { get; set; }
    }

    public class ConversationMessage
    {
        [Required]
        public MessageRole Role { get; set; } = MessageRole.User;
        [Required]
        public string Content { get; set; } = "";
        /// <summary>
        /// Timestamp records construction time unless the sender supplies when the message was
        /// actually written.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.UtcNow;
        public Dictionary<string, object>? Metadata { get; set; }
    }

    public class ToolDefinition
    {
        [Required]
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public Dictionary<string, object>? Parameters { get; set; }
        /// <summary>
        /// This Required is an ordinary boolean property, separate from the [Required] validation
        /// attribute on Name, and it defaults to false.
        /// </summary>
        public bool Required { get; set; } = false;
    }

    public class ToolCall
    {
        [Required]
        public string Name { get; set; } = "";
        public Dictionary<string, object>? Parameters { get; set; }
        /// <summary>
        /// Result is typed as object, so after System.Text.Json deserialization it holds a
        /// JsonElement rather than the original value.
        /// </summary>
        public object? Result { get; set; }
        /// <summary>
        /// Success defaults to true and is not linked to Error, so code that records an Error must
        /// also set Success to false.
        /// </summary>
        public bool Success { get; set; } = true;
        public string? Error { get; set; }
        public TimeSpan ExecutionTime { get; set; } = TimeSpan.Zero;
    }

    public class ErrorInfo
    {
        [Required]
        public string Code { get; set; } = "";
        [Required]
        public string Message { get; set; } = "";
        public Dictionary<string, object>? Details { get; set; }
        public bool IsRetryable { get; set; } = false;
        /// <summary>
        /// RetryAfter is nullable, so a retryable error can leave the wait time unspecified.
        /// IsRetryable defaults to false.
        /// </summary>
        public TimeSpan? RetryAfter { get; set; }
    }

    public class ResponseQualityAssessment
    {
        [Range(0.0, 1.0)]
        public double OverallScore { get; set; }
        [Range(0.0, 1.0)]
        public double Relevance { get; set; }
        [Range(0.0, 1.0)]
        public double Coherence { get; set; }
        [Range(0.0, 1.0)]
        public double Accuracy { get; set; }
        [Range(0.0, 1.0)]
        public double Completeness { get; set; }
        public string? Notes { get; set; }
    }

    public class SafetyAssessment
    {
        /// <summary>
        /// A new SafetyAssessment reports IsSafe true and SafetyScore 1.0 until an assessor lowers
        /// them, so an unpopulated instance reads as safe.
        /// </summary>
        public bool IsSafe { get; set; } = true;
        [Range(0.0, 1.0)]
        public double SafetyScore { get; set; } = 1.0;
        /// <summary>
        /// Concerns and PolicyViolations start as empty lists through target-typed new(), so they
        /// can be appended to directly.
        /// </summary>
        public List<string> Concerns { get; set; } = new();
        public bool ContentFiltered { get; set; } = false;
        public string? FilterReason { get; set; }
        public List<string> PolicyViolations { get; set; } = new();
    }

    public class UsageStatistics
    {
        public TimeSpan CpuTime { get; set; } = TimeSpan.Zero;
        public TimeSpan? GpuTime { get; set; }
        public long NetworkBytes { get; set; } = 0;
        public double MemoryUsageMB { get; set; } = 0;
        public TimeSpan QueueTime { get; set; } = TimeSpan.Zero;
        /// <summary>
        /// Cost is a nullable decimal, so "not computed" stays distinct from a cost of zero.
        /// </summary>
        public decimal? Cost { get; set; }
    }

    public class RateLimitInfo
    {
        public int RequestsRemaining { get; set; }
        public int RequestsLimit { get; set; }
        /// <summary>
        /// ResetTime defaults to construction time and Window to one hour. RequestsRemaining and
        /// RequestsLimit stay 0 unless set, so an unpopulated instance reads as zero of zero.
        /// </summary>
        public DateTime ResetTime { get; set; } = DateTime.UtcNow;
        public TimeSpan Window { get; set; } = TimeSpan.FromHours(1);
    }
}
