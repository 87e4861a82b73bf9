using System;
using System.Collections.Generic;

namespace SyleRen.Core.Constants;

/// <summary>
/// Centralized service port definitions for SyleRen microservices.
///
/// USAGE:
/// - Reference these constants instead of hardcoding port numbers
/// - Add new services here when created
/// </summary>
public static class ServicePorts
{
    /// <summary>Service Orchestrator - Central API Gateway (port 5100)</summary>
    public const int Orchestrator = 5100;

    /// <summary>Data Service - Data Processing and Storage (port 5000)</summary>
    public const int DataService = 5000;

    /// <summary>Security Service - Authentication and RBAC (port 5001)</summary>
    public const int SecurityService = 5001;

    /// <summary>Configuration Service - Configuration Management (port 5002)</summary>
    public const int ConfigurationService = 5002;

    /// <summary>Model Service - ML Inference (port 5003)</summary>
    public const int ModelService = 5003;

    /// <summary>RAG Service - RETIRED (merged into ModelService port 5003)</summary>
    [Obsolete("RAGService merged into ModelService. Use ServicePorts.ModelService (5003) instead.")]
    public const int RAGService = 5004;

    /// <summary>SFT Service - RETIRED (feedback via RLHFService → Data Service, learning via Model Service)</summary>
    [Obsolete("SFTService retired. Use DataService for feedback, ModelService for knowledge improvement.")]
    public const int SFTService = 5011;

    /// <summary>RLHF Service - RETIRED (re-pointed to Data Service; Model Service handles training)</summary>
    [Obsolete("RLHFService retired. Use DataService for feedback, ModelService for knowledge improvement.")]
    public const int RLHFService = 5012;

    /// <summary>Analytics Service - Real-time Dashboards and KPIs (port 5007)</summary>
    public const int AnalyticsService = 5007;

    /// <summary>Notification Service - Multi-channel Notifications (port 5008)</summary>
    public const int NotificationService = 5008;

    /// <summary>Integration Service - External System Connectors (port 5009)</summary>
    public const int IntegrationService = 5009;

    /// <summary>Audit Service - Compliance and Logging (port 5010)</summary>
    public const int AuditService = 5010;

    /// <summary>
    /// Get the port number for a service by name.
    /// </summary>
    public static int GetPortForService(string serviceName) => serviceName.ToLowerInvariant() switch
    {
        "orchestrator" or "serviceorchestrator" => Orchestrator,
        "dataservice" or "data" => DataService,
        "securityservice" or "security" => SecurityService,
        "configurationservice" or "configuration" or "config" => ConfigurationService,
        "modelservice" or "model" => ModelService,
        "ragservice" or "rag" => ModelService,
        "sftservice" or "sft" => 0, // retired
        "rlhfservice" or "rlhf" => 0, // retired
        "analyticsservice" or "analytics" => AnalyticsService,
        "notification" or "notificationservice" => NotificationService,
        "integration" or "integrationservice" => IntegrationService,
        "auditservice" or "audit" => AuditService,
        _ => 0
    };

    /// <summary>
    /// Get the base URL for a service from its port, host and protocol.
    /// </summary>
    public static string GetBaseUrl(string serviceName, string host = "localhost", bool useHttps = false)
    {
        // Names are matched case-insensitively. "rag" and "ragservice" resolve to the ModelService
        // port, while retired or unknown names give 0. A null name throws NullReferenceException
        // from ToLowerInvariant.
        var port = GetPortForService(serviceName);
        if (port == 0)
        {
            // Retired services (sft, rlhf) and unrecognised names come back as an empty string
            // rather than an exception. Callers can test for empty before building a request.
            return "";
        }

        var protocol = useHttps ? "https" : "http";
        return $"{protocol}://{host}:{port}";
    }

    /// <summary>All service ports as a dictionary (service name to port number).</summary>
    public static readonly Dictionary<string, int> AllServices = new()
    {
        { "Orchestrator", Orchestrator },
        { "DataService", DataService },
        { "SecurityService", SecurityService },
        { "ConfigurationService", ConfigurationService },
        { "ModelService", ModelService },
        { "AnalyticsService", AnalyticsService },
        { "NotificationService", NotificationService },
        { "IntegrationService", IntegrationService },
        { "AuditService", AuditService },
    };
}
