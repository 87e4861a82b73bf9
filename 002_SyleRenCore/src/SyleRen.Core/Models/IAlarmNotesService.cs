using AlarmNote = SyleRen.Core.Services.AlarmNoteResult;
namespace SyleRen.Core.Models;

/// <summary>
/// Represents an alarm notes service
/// </summary>
public interface IAlarmNotesService
{
    /// <summary>
    /// Saves an alarm note
    /// </summary>
    /// <param name="note">The alarm note</param>
    /// <returns>Task</returns>
    Task<bool> SaveAlarmNoteAsync(AlarmNote note);

    /// <summary>
    /// Gets an alarm note
    /// </summary>
    /// <param name="noteId">The note id</param>
    /// <returns>Task</returns>
    Task<AlarmNote> GetAlarmNoteAsync(string noteId);

    /// <summary>
    /// Updates an alarm note
    /// </summary>
    /// <param name="note">The alarm note</param>
    /// <returns>Task</returns>
    Task<bool> UpdateAlarmNoteAsync(AlarmNote note);

    /// <summary>
    /// Gets notes for an alarm
    /// </summary>
    /// <param name="alarmCode">The alarm code</param>
    /// <returns>Task</returns>
    Task<List<AlarmNote>> GetNotesForAlarmAsync(string alarmCode);

    /// <summary>
    /// Finds similar events
    /// </summary>
    /// <param name="alarmCode">The alarm code</param>
    /// <param name="equipmentId">The equipment id</param>
    /// <param name="limit">The limit count</param>
    /// <returns>Task</returns>
    Task<List<SimilarEvent>> FindSimilarEventsAsync(
        string alarmCode,
        string equipmentId,
        int limit = 10);

    /// <summary>
    /// Analyzes alarm patterns
    /// </summary>
    /// <param name="equipmentId">The Equipment id</param>
    /// <param name="timeRange">The time range</param>
    /// <returns>Task</returns>
    Task<AlarmPatternAnalysis> AnalyzeAlarmPatternsAsync(
        string equipmentId,
        TimeSpan timeRange);

    /// <summary>
    /// Searches expert knowledge
    /// </summary>
    /// <param name="query">The search query</param>
    /// <param name="equipmentId">The equipment id</param>
    /// <param name="limit">The limit count</param>
    /// <returns>Task</returns>
    Task<List<ExpertSolution>> SearchExpertKnowledgeAsync(
        string query,
        string equipmentId,
        int limit = 10);

    /// <summary>
    /// Rates an expert solution
    /// </summary>
    /// <param name="solutionId">The solution id</param>
    /// <param name="helpful">The helpful flag</param>
    /// <returns>Task</returns>
    Task<bool> RateExpertSolutionAsync(string solutionId, bool helpful);

    /// <summary>
    /// Logs an emergency contact
    /// </summary>
    /// <param name="contactLog">The emergency contact log</param>
    /// <returns>Task</returns>
    Task<bool> LogEmergencyContactAsync(EmergencyContactLog contactLog);

    /// <summary>
    /// Creates a follow up task
    /// </summary>
    /// <param name="task">The follow up task</param>
    /// <returns>Task</returns>
    Task<bool> CreateFollowUpTaskAsync(FollowUpTask task);

    /// <summary>
    /// Gets open tasks
    /// </summary>
    /// <param name="equipmentId">The equipment id</param>
    /// <returns>Task</returns>
    Task<List<FollowUpTask>> GetOpenTasksAsync(string equipmentId);

    /// <summary>
    /// Completes a task
    /// </summary>
    /// <param name="taskId">The task id</param>
    /// <param name="completedBy">The user completing the task</param>
    /// <param name="completionNotes">The Completion Notes</param>
    /// <returns>Task</returns>
    Task<bool> CompleteTaskAsync(
        string taskId,
        string completedBy,
        string? completionNotes);

    /// <summary>
    /// Gets alarm management statistics for a period
    /// </summary>
    /// <param name="startDate">The start date</param>
    /// <param name="endDate">The end date</param>
    /// <returns>Task</returns>
    Task<AlarmNotesStatistics> GetStatisticsAsync(
        DateTime startDate,
        DateTime endDate);

    /// <summary>
    /// Gets the most helpful notes in the system
    /// </summary>
    /// <param name="limit">The limit count</param>
    /// <returns>Task</returns>
    Task<List<AlarmNote>> GetMostHelpfulNotesAsync(int limit = 10);
}
