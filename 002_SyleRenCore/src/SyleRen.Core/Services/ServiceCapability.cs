namespace SyleRen.Core.Services;

/// <summary>
/// Capabilities of foundation services for MetaController integration
/// </summary>
public enum ServiceCapability
{
    /// <summary>
    /// AIInference is 0 and the default; numbers follow declaration order.
    /// </summary>
    AIInference,
    KnowledgeRetrieval,
    Notification,
    DataStorage,
    Security,
    Analytics,
    Configuration,
    Compliance,
    Integration,
    ModelTraining
}
