/*
 * HTTP client an agent uses to register with a central routing controller and report to it. The
 * constructor fixes the base address and a 5-second timeout on one HttpClient, which every call
 * then shares. RegisterAsync posts the agent's capabilities from config and, only if that
 * succeeds, posts the current process ID. The other methods post health, per-request timings and a
 * processing flag. Every method catches and logs all exceptions, cancellation included, so callers
 * never see a failure, not even a failed registration.
 */
using Microsoft.Extensions.Logging;
using SyleRen.Core.Models.MetaController;
using System.Diagnostics;
using System.Net.Http.Json;

namespace SyleRen.Core.Services
{
    /// <summary>
    /// Client for agent to communicate with Meta Controller.
    /// Handles registration, health updates, and metrics reporting.
    /// </summary>
    public class MetaControllerClient : IMetaControllerClient
    {
        private readonly ILogger<MetaControllerClient> _logger;
        private readonly HttpClient _httpClient;
        private readonly MetaControllerAgentConfig _config;
        private readonly string _metaControllerUrl;

        public MetaControllerClient(
            ILogger<MetaControllerClient> logger,
            IHttpClientFactory httpClientFactory,
            MetaControllerAgentConfig config)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _config = config ?? throw new ArgumentNullException(nameof(config));
            // The factory is used directly without a null check, unlike logger and config.
            _httpClient = httpClientFactory.CreateClient();
            // Applies to every request. A timeout throws inside the call and is caught by that
            // method's handler.
            _httpClient.Timeout = TimeSpan.FromSeconds(5); // Reasonable timeout

            // The config property already defaults to the same URL; this fallback only applies if
            // it was set to null.
            _metaControllerUrl = config.MetaControllerUrl ?? "http://localhost:5200";
            // Runs outside any try block, so a malformed URL makes construction throw.
            _httpClient.BaseAddress = new Uri(_metaControllerUrl);

            _logger.LogInformation("MetaControllerClient initialized for agent {AgentId} -> {MetaControllerUrl}",
                _config.AgentId, _metaControllerUrl);
        }

        /// <summary>
        /// Register agent with Meta Controller.
        /// </summary>
        public async Task RegisterAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                _logger.LogInformation("Registering agent {AgentId} with Meta Controller", _config.AgentId);

                // Each intent string is parsed case-insensitively against IntentCategory. A string
                // that names no member throws here, and the outer catch turns that into a logged,
                // skipped registration.
                var capability = new AgentCapability
                {
                    AgentId = _config.AgentId,
                    DisplayName = _config.DisplayName,
                    Description = _config.Description,
                    SupportedIntents = _config.SupportedIntents
                        .Select(intent => Enum.Parse<IntentCategory>(intent, true))
                        .ToList(),
                    Keywords = _config.Keywords,
                    Patterns = _config.Patterns,
                    BaseUrl = _config.BaseUrl,
                    HandleEndpoint = _config.HandleEndpoint,
                    IsAvailable = true,
                    Priority = _config.Priority
                };

                // The leading "/" makes the path resolve from the root of the base address,
                // dropping any path segment the base URL had.
                var response = await _httpClient.PostAsJsonAsync(
                    $"/api/routing/agents/register",
                    capability,
                    cancellationToken);

                // The body is read before EnsureSuccessStatusCode throws, so the log contains the
                // server's message. The throw then reaches the outer catch, which logs the failure
                // a second time.
                if (!response.IsSuccessStatusCode)
                {
                    var errorContent = await response.Content.ReadAsStringAsync();
                    _logger.LogError("Registration failed with {StatusCode}: {Error}",
                        response.StatusCode, errorContent);
                }

                response.EnsureSuccessStatusCode();

                _logger.LogInformation("✅ Successfully registered with Meta Controller");

                // Also update process ID after registration (non-critical, can fail silently)
                try
                {
                    // Reached only after a successful registration.
                    await UpdateProcessIdAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Failed to update process ID (non-critical)");
                    // Don't throw - this is non-critical
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to register with Meta Controller");
            }
        }

        /// <summary>
        /// Report health status to Meta Controller.
        /// </summary>
        public async Task ReportHealthAsync(bool isHealthy, CancellationToken cancellationToken = default)
        {
            try
            {
                // Health goes under /api/routing/agents while the metric calls below use
                // /api/agents. The body is {"isHealthy": true|false}.
                var response = await _httpClient.PostAsJsonAsync(
                    $"/api/routing/agents/{_config.AgentId}/health",
                    new { isHealthy },
                    cancellationToken);

                response.EnsureSuccessStatusCode();

                _logger.LogDebug("Reported health: {IsHealthy}", isHealthy);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to report health to Meta Controller");
                // Don't throw - health reporting is non-critical
            }
        }

        /// <summary>
        /// Record a successful request with response time.
        /// </summary>
        public async Task RecordSuccessAsync(int responseTimeMs, CancellationToken cancellationToken = default)
        {
            try
            {
                // The body is {"responseTimeMs": n}. The value is passed through as given, with no
                // check.
                var response = await _httpClient.PostAsJsonAsync(
                    $"/api/agents/{_config.AgentId}/metrics/success",
                    new { responseTimeMs },
                    cancellationToken);

                response.EnsureSuccessStatusCode();

                _logger.LogDebug("Request succeeded: {ResponseTime}ms", responseTimeMs);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to record success metric");
                // Don't throw - metrics are non-critical
            }
        }

        /// <summary>
        /// Record a failed request with response time.
        /// </summary>
        public async Task RecordFailureAsync(int responseTimeMs, CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _httpClient.PostAsJsonAsync(
                    $"/api/agents/{_config.AgentId}/metrics/failure",
                    new { responseTimeMs },
                    cancellationToken);

                response.EnsureSuccessStatusCode();

                _logger.LogDebug("Request failed: {ResponseTime}ms", responseTimeMs);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to record failure metric");
                // Don't throw - metrics are non-critical
            }
        }

        /// <summary>
        /// Update processing status.
        /// </summary>
        public async Task SetProcessingAsync(bool isProcessing, CancellationToken cancellationToken = default)
        {
            try
            {
                var response = await _httpClient.PostAsJsonAsync(
                    $"/api/agents/{_config.AgentId}/metrics/processing",
                    new { isProcessing },
                    cancellationToken);

                response.EnsureSuccessStatusCode();

                _logger.LogDebug("Processing status: {IsProcessing}", isProcessing);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to update processing status");
                // Don't throw - metrics are non-critical
            }
        }

        /// <summary>
        /// Update process ID after registration.
        /// </summary>
        public async Task UpdateProcessIdAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                // Reports the ID of the operating-system process hosting this client.
                var processId = Process.GetCurrentProcess().Id;
                var response = await _httpClient.PostAsJsonAsync(
                    $"/api/agents/{_config.AgentId}/metrics/processid",
                    new { processId },
                    cancellationToken);

                response.EnsureSuccessStatusCode();

                _logger.LogInformation("Updated process ID: {ProcessId}", processId);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to update process ID");
                // Don't throw - metrics are non-critical
            }
        }
    }

    /// <summary>
    /// Configuration for a specialized agent to register with Meta Controller
    /// </summary>
    public class MetaControllerAgentConfig
    {
        /// <summary>
        /// Inserted as-is into every request path, and used as the registration identity.
        /// </summary>
        public string AgentId { get; set; } = string.Empty;
        public string DisplayName { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        /// <summary>
        /// Each entry must name an IntentCategory member, ignoring case, or RegisterAsync fails
        /// before sending anything.
        /// </summary>
        public List<string> SupportedIntents { get; set; } = new();
        public List<string> Keywords { get; set; } = new();
        public List<string> Patterns { get; set; } = new();
        public string BaseUrl { get; set; } = string.Empty;
        public string HandleEndpoint { get; set; } = string.Empty;
        /// <summary>
        /// Sent unchanged in the registration payload.
        /// </summary>
        public int Priority { get; set; } = 50;

        public string MetaControllerUrl { get; set; } = "http://localhost:5200";
    }


}
