namespace SyleRen.Core.Models.AI;

// Types named by IModelInferenceService; nothing reads their members.
public class AISuggestion { }
public class AlarmAnalysisContext { }
public class AlarmInsightsSummary { }
