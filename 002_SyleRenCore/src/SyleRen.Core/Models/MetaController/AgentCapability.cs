namespace SyleRen.Core.Models.MetaController;

/// <summary>
/// What an agent registers with the Meta Controller: the intents it handles and where to reach it.
/// </summary>
public class AgentCapability
{
    public string AgentId { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public List<IntentCategory> SupportedIntents { get; set; } = new();
    public List<string> Keywords { get; set; } = new();
    public List<string> Patterns { get; set; } = new();
    public string BaseUrl { get; set; } = string.Empty;
    public string HandleEndpoint { get; set; } = string.Empty;
    public bool IsAvailable { get; set; }
    public int Priority { get; set; }
}

// Types named by RoutingDecision and RelatedConcept; nothing reads their members.
public class AnswerSection { }
public class TermOccurrence { }
