/*
 * Plain settings classes with built-in defaults, gathered under one root object, SdkConfiguration,
 * which holds one instance of each section plus lists of services and agents. The root initialises
 * every section and collection with new(), so a freshly built instance can be read without null
 * checks unless a setter later assigns null. Its helper methods only filter and sort the Services
 * and Agents lists and return fresh lists or single matches; they never change the stored
 * collections.
 */
using Microsoft.Extensions.Configuration;
using System.ComponentModel.DataAnnotations;
using SyleRen.Core.Constants;

namespace SyleRen.Core.Configuration;

/// <summary>
/// Path defaults are relative and use Windows-style backslash separators.
/// </summary>
public class InstallationConfig
{
    public string RootPath { get; set; } = string.Empty;
    public string BuildConfiguration { get; set; } = "Debug";
    public string TargetFramework { get; set; } = "net8.0";
    public string DataPath { get; set; } = ".\\Data";
    public string LogPath { get; set; } = ".\\Logs";
}

public class OrchestratorConfig
{
    /// <summary>
    /// The default port comes from the shared ServicePorts constant, so both stay in step unless
    /// this value is overridden.
    /// </summary>
    public int Port { get; set; } = ServicePorts.Orchestrator;
    public int HealthCheckIntervalSeconds { get; set; } = 30;
    public int ServiceStartupTimeoutSeconds { get; set; } = 60;
    public int MaxConcurrentStartups { get; set; } = 3;
    public bool AutoStartServices { get; set; } = true;
    public bool AutoRestartOnFailure { get; set; } = true;
    public int MaxRestartAttempts { get; set; } = 3;
    public int RestartDelaySeconds { get; set; } = 10;
}

public class DatabaseConfig
{
    public string SecurityDatabase { get; set; } = ".\\Data\\security.db";
    public string ModelDatabase { get; set; } = ".\\Data\\models.db";
    public string KnowledgeDatabase { get; set; } = ".\\Data\\semiconductor_knowledge.db";
    public string TrainingDatabase { get; set; } = ".\\Data\\semiconductor_training.db";
    public string AnalyticsDatabase { get; set; } = ".\\Data\\analytics.db";
}

public class ModelConfig
{
    public string FastModel { get; set; } = "gemma3:270m";
    public double FastResponseTime { get; set; } = 1.5;
    public int FastMaxTokens { get; set; } = 400;
    public string DetailedModel { get; set; } = "gpt-oss:20b";
    public double DetailedResponseTime { get; set; } = 96.0;
    public int DetailedMaxTokens { get; set; } = 2000;
}

public class TimeoutConfig
{
    public int Connection { get; set; } = 30;
    public int Request { get; set; } = 90;
    public int HealthCheck { get; set; } = 10;
    public int ServiceStartup { get; set; } = 60;
}

/// <summary>
/// Root settings object; Services and Agents are plain lists, so duplicate names are allowed and
/// the lookup helpers below decide which entry wins.
/// </summary>
public class SdkConfiguration
{
    // Configuration Sections
    public InstallationConfig Installation { get; set; } = new();
    public OrchestratorConfig Orchestrator { get; set; } = new();
    public List<ServiceConfig> Services { get; set; } = new();
    public List<AgentConfig> Agents { get; set; } = new();
    public OllamaConfig Ollama { get; set; } = new();
    public DatabaseConfig Databases { get; set; } = new();
    public LoggingConfig Logging { get; set; } = new();
    public ModelConfig Models { get; set; } = new();
    public TimeoutConfig Timeouts { get; set; } = new();
    public SecurityConfig Security { get; set; } = new();
    public Dictionary<string, string> TaskRecommendations { get; set; } = new();

    // Helper Methods
    public ServiceConfig? GetService(string serviceName)
    {
        // Matching ignores case, so "Api" and "API" find the same entry; with duplicate names the
        // first in list order wins, and null means no match. Each Name must be non-null, since
        // Equals is called on it.
        return Services.FirstOrDefault(s => s.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase));
    }

    public List<ServiceConfig> GetServicesByPriority()
    {
        // Sorts ascending by Priority, then by Name with the default string comparer; for example
        // (2,"b"), (1,"z"), (2,"a") comes back as z, a, b. A new list is returned, so reordering
        // it leaves Services untouched.
        return Services.OrderBy(s => s.Priority).ThenBy(s => s.Name).ToList();
    }

    public List<ServiceConfig> GetCriticalServices()
    {
        // Keeps only services flagged Critical, lowest Priority first; OrderBy is stable, so equal
        // priorities keep their order in Services.
        return Services.Where(s => s.Critical).OrderBy(s => s.Priority).ToList();
    }

    public AgentConfig? GetAgent(string agentName)
    {
        // Same case-insensitive, first-match-wins rule as GetService, applied to Agents.
        return Agents.FirstOrDefault(a => a.Name.Equals(agentName, StringComparison.OrdinalIgnoreCase));
    }

    public List<AgentConfig> GetEnabledAgents()
    {
        // Enabled agents come back in their original list order.
        return Agents.Where(a => a.Enabled).ToList();
    }
}

public class ServiceConfig
{
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Lower values sort earlier in GetServicesByPriority and GetCriticalServices, so a service
    /// left at 3 falls after any set to 1 or 2.
    /// </summary>
    public int Priority { get; set; } = 3;
    public bool Critical { get; set; }
    public int Port { get; set; }
    public string ExecutablePath { get; set; } = string.Empty;
    public string HealthEndpoint { get; set; } = "/health";
    public bool AutoStart { get; set; } = true;
    public string Description { get; set; } = string.Empty;
    public List<string> Dependencies { get; set; } = new();
}

public class AgentConfig
{
    public string Name { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string AssemblyPath { get; set; } = string.Empty;
    public bool Enabled { get; set; }
    public string AIPatterns { get; set; } = string.Empty;
    public string RequiredServices { get; set; } = string.Empty;
    public Dictionary<string, string> Configuration { get; set; } = new();
}

public class OllamaConfig
{
    public string BaseUrl { get; set; } = "http://localhost:11434";
    public string DefaultModel { get; set; } = "gemma3:270m";
    public int TimeoutSeconds { get; set; } = 90;
    public int MaxRetries { get; set; } = 3;
}

public class LoggingConfig
{
    public string LogLevel { get; set; } = "Information";
    public string LogPath { get; set; } = ".\\Logs";
    public int MaxLogFileSizeMB { get; set; } = 10;
    public int RetainLogDays { get; set; } = 30;
    public bool EnableConsoleLogging { get; set; } = true;
    public bool EnableFileLogging { get; set; } = true;
}

public class SecurityConfig
{
    public string JwtSecretKey { get; set; } = string.Empty;
    public int JwtExpiryHours { get; set; } = 8;
    public int RefreshTokenExpiryDays { get; set; } = 7;
    public int MaxFailedLoginAttempts { get; set; } = 5;
    public int AccountLockoutMinutes { get; set; } = 15;
}
