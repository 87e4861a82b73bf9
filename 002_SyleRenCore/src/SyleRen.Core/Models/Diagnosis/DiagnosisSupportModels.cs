namespace SyleRen.Core.Models.Diagnosis;

// Types named by the diagnosis models; nothing reads their members.
public class ProcessCapabilityAnalysis { }
public class RepairRecommendation { }
public class RootCauseIndicator { }
