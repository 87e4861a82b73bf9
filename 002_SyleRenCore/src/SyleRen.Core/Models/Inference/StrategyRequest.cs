using SyleRen.Core.Models.Inference;

namespace SyleRen.Core.Models.Inference
{
    /// <summary>
    /// Request for multi-agent strategy planning
    /// </summary>
    public class StrategyRequest
    {
        /// <summary>
        /// User's natural language query
        /// </summary>
        public string UserQuery { get; set; } = string.Empty;
        
        /// <summary>
        /// Equipment being analyzed
        /// </summary>
        public string Equipment { get; set; } = null!;
        
        /// <summary>
        /// Three-pillar knowledge from Memory Service
        /// </summary>
        public ThreePillarKnowledge PillarKnowledge { get; set; } = null!;
        
        /// <summary>
        /// Current equipment state
        /// </summary>
        public Dictionary<string, object> EquipmentState { get; set; } = null!;
        
        /// <summary>
        /// Available agents that can be invoked
        /// </summary>
        public List<string> AvailableAgents { get; set; } = new();
        
        /// <summary>
        /// Maximum number of agents to include in strategy
        /// </summary>
        public int MaxAgents { get; set; } = 5;
    }
    
    /// <summary>
    /// Response from strategy planning
    /// </summary>
    public class StrategyResponse
    {
        /// <summary>
        /// List of agents to call in order of priority
        /// </summary>
        public List<AgentCall> AgentCalls { get; set; } = new();
        
        /// <summary>
        /// Overall confidence in the strategy
        /// </summary>
        public double Confidence { get; set; }
        
        /// <summary>
        /// Reasoning behind the strategy selection
        /// </summary>
        public string Reasoning { get; set; } = string.Empty;
        
        /// <summary>
        /// Estimated total execution time
        /// </summary>
        public int EstimatedExecutionTime { get; set; }
        
        /// <summary>
        /// Timestamp when strategy was generated
        /// </summary>
        public DateTime GeneratedAt { get; set; } = DateTime.UtcNow;
    }
    
    /// <summary>
    /// Individual agent call within a strategy
    /// </summary>
    public class AgentCall
    {
        /// <summary>
        /// Name of the agent to call
        /// </summary>
        public string AgentName { get; set; } = string.Empty;
        
        /// <summary>
        /// Priority (1 = highest)
        /// </summary>
        public int Priority { get; set; }
        
        /// <summary>
        /// Parameters to pass to the agent
        /// </summary>
        public Dictionary<string, object> Parameters { get; set; } = null!;
        
        /// <summary>
        /// Reason for including this agent
        /// </summary>
        public string Reason { get; set; } = string.Empty;
        
        /// <summary>
        /// Estimated execution time in seconds
        /// </summary>
        public int EstimatedTime { get; set; } = 2;
    }
    
    /// <summary>
    /// Three-pillar knowledge structure
    /// </summary>
    public class ThreePillarKnowledge
    {
        /// <summary>
        /// Equipment identifier
        /// </summary>
        public string Equipment { get; set; } = null!;
        
        /// <summary>
        /// User query that triggered retrieval
        /// </summary>
        public string Query { get; set; } = string.Empty;
        
        /// <summary>
        /// Pillar 1: Generic checks for all machines
        /// </summary>
        public string GenericChecks { get; set; } = string.Empty;
        
        /// <summary>
        /// Confidence in generic checks (0-1)
        /// </summary>
        public double GenericConfidence { get; set; } = 0.8;
        
        /// <summary>
        /// Pillar 2: Fireside insights from maintenance history
        /// </summary>
        public string FiresideInsights { get; set; } = string.Empty;
        
        /// <summary>
        /// Confidence in fireside insights (0-1)
        /// </summary>
        public double FiresideConfidence { get; set; } = 0.95;
        
        /// <summary>
        /// Pillar 3: Learned patterns from similar equipment (Fleet intelligence)
        /// </summary>
        public string LearnedPatterns { get; set; } = string.Empty;
        
        /// <summary>
        /// Confidence in learned patterns (0-1)
        /// </summary>
        public double LearnedConfidence { get; set; } = 0.9;
        
        /// <summary>
        /// List of knowledge sources used
        /// </summary>
        public List<Enums.KnowledgeSource> SourcesUsed { get; set; } = new();
        
        /// <summary>
        /// Overall confidence across all pillars
        /// </summary>
        public double OverallConfidence { get; set; }
        
        /// <summary>
        /// Timestamp when knowledge was retrieved
        /// </summary>
        public DateTime RetrievedAt { get; set; } = DateTime.UtcNow;
        
        /// <summary>
        /// Processing time to retrieve all pillars
        /// </summary>
        public int RetrievalTimeMs { get; set; }
    }
}
