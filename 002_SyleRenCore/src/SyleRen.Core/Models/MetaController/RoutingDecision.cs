/*
 * Routing result naming the selected agent with its confidence, reasoning, orchestration pattern
 * and response text. It also carries optional document images, procedure steps, abbreviation data
 * and answer sections. AlternativeAgents, AgentEndpoint, ParticipatingAgents and ConversationId
 * have no initializer, so they are null on a new instance.
 */
using System.Text.Json.Serialization;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.MetaController;

public class RoutingDecision
{
    public bool IsSuccess { get; set; }
    public string SelectedAgent { get; set; } = string.Empty;
    
    // Response property maps to Content for controller compatibility
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string Response 
    { 
        // Response reads and writes Content, so both names serialize with the same text. When
        // deserializing, whichever of the two appears later in the JSON sets the value.
        get => Content; 
        set => Content = value; 
    }
    
    public double Confidence { get; set; }
    public string Reasoning { get; set; } = string.Empty;
    public Dictionary<string, double> AlternativeAgents { get; set; }
    public string AgentEndpoint { get; set; }
    public OrchestrationPattern Pattern { get; set; }
    public List<string> ParticipatingAgents { get; set; }
    public int EstimatedResponseTimeSeconds { get; set; }
    public bool RequiresHumanEscalation { get; set; }
    public string? EscalationReason { get; set; }
    public bool RequiresClarification { get; set; }
    public string? ClarificationReason { get; set; }
    public string ConversationId { get; set; }
    public string Content { get; set; } = string.Empty;
    
    // Document references
    public List<string>? SourceDocuments { get; set; }
    public List<ImageInfo>? Images { get; set; }
    
    // Procedure step information
    public List<ProcedureStep>? ProcedureSteps { get; set; }
    public int? HighlightedStepNumber { get; set; }
    
    // Abbreviation lookup metadata
    public bool IsAbbreviationLookup { get; set; }
    public string? Abbreviation { get; set; }
    public string? ExpandedTerm { get; set; }
    
    // Multi-concept answer sections
    public List<AnswerSection>? AnswerSections { get; set; }
    
    public bool NeedsRefinement { get; set; }
    public List<string>? SuggestedAreas { get; set; }
    /// <summary>
    /// Named like its enum type; null means no category was set.
    /// </summary>
    public IntentCategory? IntentCategory { get; set; }
    public bool IsEmergency { get; set; }
}
