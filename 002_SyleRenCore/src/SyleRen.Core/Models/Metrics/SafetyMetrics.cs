namespace SyleRen.Core.Models.Metrics;

// Named by InferenceMetrics.Safety; nothing reads its members.
public class SafetyMetrics { }
