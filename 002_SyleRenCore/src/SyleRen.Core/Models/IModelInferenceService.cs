using AlarmNote = SyleRen.Core.Services.AlarmNoteResult;
using SyleRen.Core.Models.AI;

namespace SyleRen.Core.Models;

/// <summary>
/// Service interface for AI model inference and learning
/// </summary>
public interface IModelInferenceService
{
    /// <summary>
    /// Generates AI suggestions for an alarm based on historical data
    /// </summary>
    /// <param name="context">Analysis context</param>
    /// <returns>AI suggestions</returns>
    Task<List<AISuggestion>> GetAlarmSuggestionsAsync(AlarmAnalysisContext context);

    /// <summary>
    /// Rates an AI suggestion as helpful or not (for continuous learning)
    /// </summary>
    /// <param name="suggestionId">The ID of the suggestion</param>
    /// <param name="isHelpful">Whether the suggestion was helpful</param>
    /// <returns>True if rating was recorded for model improvement</returns>
    Task<bool> RateSuggestionAsync(
        string suggestionId, 
        bool isHelpful);

    /// <summary>
    /// Provides conversational AI assistance for complex alarm scenarios
    /// </summary>
    /// <param name="query">User query</param>
    /// <param name="equipmentId">Equipment context</param>
    /// <returns>AI response</returns>
    Task<string> ChatQueryAsync(string query, string equipmentId);

    /// <summary>
    /// Continues an AI conversation with context
    /// </summary>
    /// <param name="conversationHistory">Previous messages</param>
    /// <param name="newMessage">New user message</param>
    /// <param name="equipmentId">Equipment context</param>
    /// <returns>AI response</returns>
    Task<string> ContinueConversationAsync(
        List<Inference.ConversationMessage> conversationHistory,
        string newMessage,
        string equipmentId);

    /// <summary>
    /// Analyzes alarm patterns for trend detection
    /// </summary>
    /// <param name="equipmentId">The equipment ID</param>
    /// <param name="historicalData">Historical alarm data</param>
    /// <returns>Pattern analysis results</returns>
    Task<AlarmPatternAnalysis> AnalyzePatternsAsync(
        string equipmentId, 
        List<AlarmNote> historicalData);

    /// <summary>
    /// Provides predictive maintenance insights
    /// </summary>
    /// <param name="notes">Historical alarm notes</param>
    /// <returns>Insights summary</returns>
    Task<AlarmInsightsSummary> GenerateInsightsAsync(List<AlarmNote> notes);

    /// <summary>
    /// Warm up the AI models
    /// </summary>
    /// <param name="models">The models to warm up</param>
    /// <param name="cancellationToken">The cancellation token</param>
    /// <returns>Task</returns>
    Task WarmupModelsAsync(
        string[] models,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets AI-powered alarm assistance based on context
    /// </summary>
    /// <param name="request">The alarm assistance request</param>
    /// <returns>Task</returns>
    Task<object> GetAlarmAssistanceAsync(object request);

    /// <summary>
    /// Gets AI-suggested troubleshooting steps
    /// </summary>
    /// <param name="alarmCode">Alarm code</param>
    /// <param name="equipmentId">ID of Equipment</param>
    /// <returns>Task</returns>
    Task<List<string>> GetTroubleshootingAsync(string alarmCode, string equipmentId);
}
