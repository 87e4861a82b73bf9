namespace SyleRen.Core.Models;

// Types named by IAlarmNotesService and IModelInferenceService; nothing reads their members.
public class AlarmNotesStatistics { }
public class AlarmPatternAnalysis { }
public class EmergencyContactLog { }
public class ExpertSolution { }
public class FollowUpTask { }
public class SimilarEvent { }
