/*
 * Provides the shared lifecycle and request pipeline that concrete agents inherit. InitializeAsync
 * moves Status from Uninitialized to Ready, StartAsync moves it to Running and StopAsync moves it
 * to Stopped, and each public step calls a protected On... hook that derived classes override.
 * ProcessRequestAsync validates a request, hands it to OnProcessRequestAsync, records the outcome
 * in the instance's EpisodicMemory and stamps response metadata. Optional security, audit,
 * metrics, data and health services are looked up at runtime by type name through reflection and
 * the IServiceProvider, and each of these paths returns early when its service cannot be found.
 * EpisodicMemory is a lock-guarded, size-capped list of recent activities.
 */
using System.Collections;
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using SyleRen.Core.Models;

namespace SyleRen.Core.Agents
{
    /// <summary>
    /// Base class for all application agents
    /// </summary>
    public abstract class BaseApplicationAgent : IApplicationAgent
    {
        /// <summary>
        /// Used both by the generic helpers and by the reflection lookups. The constructor rejects
        /// null, so later calls need no null check.
        /// </summary>
        protected readonly IServiceProvider ServiceProvider;
        protected readonly ILogger Logger;
        
        /// <summary>
        /// Starts as a fresh GUID string from the constructor. InitializeAsync replaces it with
        /// configuration.AgentId, so the value in audit events and response metadata depends on
        /// whether initialization has run.
        /// </summary>
        public string AgentId { get; protected set; }
        public string AgentName { get; protected set; }
        public abstract AgentType Type { get; }
        public abstract string Version { get; }
        /// <summary>
        /// Written only by this class's lifecycle methods and read by StartAsync's guard and
        /// GetHealthAsync. Derived classes can also set it.
        /// </summary>
        public AgentStatus Status { get; protected set; }
        
        protected AgentConfiguration Configuration { get; set; }
        protected EpisodicMemory EpisodicMemory { get; set; }
        /// <summary>
        /// StopAsync cancels this before OnStopAsync runs, so derived agents can watch its token to
        /// end background work. This class creates it only in the constructor, so it stays
        /// cancelled after a stop.
        /// </summary>
        protected CancellationTokenSource ShutdownTokenSource { get; set; }
        
        protected BaseApplicationAgent(
            IServiceProvider serviceProvider,
            ILogger logger)
        {
            ServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            Logger = logger ?? throw new ArgumentNullException(nameof(logger));
            AgentId = Guid.NewGuid().ToString();
            // Defaults to the runtime type name of the concrete subclass; for example, an agent
            // class named ReportAgent starts with the name ReportAgent. InitializeAsync later
            // overwrites it from configuration.
            AgentName = GetType().Name;
            Status = AgentStatus.Uninitialized;
            ShutdownTokenSource = new CancellationTokenSource();
            // Created here so GetHealthAsync and GetActivityHistoryAsync already work before
            // initialization. InitializeEpisodicMemoryAsync later replaces it with a new empty
            // instance.
            EpisodicMemory = new EpisodicMemory();
        }

        /// <summary>
        /// Get the capabilities of this agent
        /// </summary>
        public abstract Task<AgentCapabilities> GetCapabilitiesAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Handle a validated request in the derived agent
        /// </summary>
        protected abstract Task<AgentResponse> OnProcessRequestAsync(
            Models.AgentContext request,
            CancellationToken cancellationToken);

        /// <summary>
        /// Helper method to safely get services from the service provider
        /// </summary>
        protected T? GetService<T>() where T : class
        {
            return ServiceProvider.GetService<T>();
        }

        /// <summary>
        /// Helper method to get required services with proper error handling
        /// </summary>
        protected T GetRequiredService<T>() where T : class
        {
            return ServiceProvider.GetRequiredService<T>();
        }

        /// <summary>
        /// Check if a service is registered in the service provider
        /// </summary>
        protected bool IsServiceRegistered<T>() where T : class
        {
            // Tests for the service by resolving it. A registered factory therefore still runs,
            // and for a transient registration an instance is created and then discarded.
            return ServiceProvider.GetService<T>() != null;
        }

        /// <summary>
        /// Tries Type.GetType first, which finds an unqualified name only in the calling assembly
        /// or the core library. It then scans each assembly already loaded into the current
        /// AppDomain and returns the first match. An assembly that is not yet loaded is not
        /// searched, and null means no match was found.
        /// </summary>
        private static System.Type? ResolveType(string typeName)
        {
            return System.Type.GetType(typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(typeName))
                    .FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// Combines ResolveType with the non-throwing GetService, so both an unknown type name and
        /// an unregistered type give null instead of an exception.
        /// </summary>
        private object? GetServiceByName(string typeName)
        {
            var serviceType = ResolveType(typeName);
            return serviceType != null ? ServiceProvider.GetService(serviceType) : null;
        }
        
        /// <summary>
        /// Initialize the agent with configuration
        /// </summary>
        public virtual async Task<AgentInitializationResult> InitializeAsync(
            AgentConfiguration configuration,
            CancellationToken cancellationToken = default)
        {
            Logger.LogInformation("🚀 Initializing agent {AgentName} ({AgentId})", AgentName, AgentId);
            // Stays at Initializing on the two early-return failure paths below; only a thrown
            // exception moves it to Error.
            Status = AgentStatus.Initializing;
            
            var result = new AgentInitializationResult();
            
            try
            {
                // Identity is copied from the argument before any check. Even a failed
                // initialization therefore leaves AgentId and AgentName set to the configured
                // values. A null configuration throws here and is reported through the catch
                // block.
                Configuration = configuration;
                AgentId = configuration.AgentId;
                AgentName = configuration.AgentName;
                
                // Validate security context
                if (!await ValidateSecurityContextDynamicAsync(configuration.SecurityContext))
                {
                    // Returning here leaves result.Success false and Status at Initializing.
                    // Callers must inspect the result, not Status, to detect this failure.
                    result.Errors.Add("Invalid security context");
                    return result;
                }
                
                // Initialize episodic memory
                await InitializeEpisodicMemoryAsync(cancellationToken);
                
                // Call derived class initialization
                var initResult = await OnInitializeAsync(configuration, cancellationToken);
                // A failed derived initialization is reported the same way. Its errors are copied
                // into the result, capabilities are not read, and Status is left at Initializing.
                if (!initResult.Success)
                {
                    result.Errors.AddRange(initResult.Errors);
                    return result;
                }
                
                // Get capabilities
                result.Capabilities = await GetCapabilitiesAsync(cancellationToken);
                
                // Ready is set only after capabilities have been fetched. StartAsync accepts no
                // other status.
                Status = AgentStatus.Ready;
                result.Success = true;
                result.Message = $"Agent {AgentName} initialized successfully";
                
                // The audit event is sent after Status is Ready and Success is true.
                // LogAuditEventDynamicAsync catches its own failures, so a missing or failing
                // audit service cannot turn this success into an error.
                Logger.LogInformation("✅ Agent {AgentName} initialized successfully", AgentName);
                
                // Log audit event (conditional - only if AuditService available)
                await LogAuditEventDynamicAsync("AgentInitialized", new Dictionary<string, object>
                {
                    ["AgentName"] = AgentName,
                    ["AgentType"] = Type.ToString()
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "❌ Failed to initialize agent {AgentName}", AgentName);
                // Reached by exceptions from memory setup, OnInitializeAsync or
                // GetCapabilitiesAsync. The security check does not reach this block because it
                // converts its own exceptions to false.
                Status = AgentStatus.Error;
                result.Success = false;
                result.Errors.Add(ex.Message);
            }
            
            return result;
        }
        
        /// <summary>
        /// Start the agent's operation
        /// </summary>
        public virtual async Task StartAsync(CancellationToken cancellationToken = default)
        {
            // Only a Ready agent may start. A stopped or failed agent must run InitializeAsync
            // again, which has no status guard, before it can be started.
            if (Status != AgentStatus.Ready)
            {
                throw new InvalidOperationException($"Agent must be in Ready status to start. Current status: {Status}");
            }
            
            Logger.LogInformation("▶️ Starting agent {AgentName}", AgentName);
            // Running is set before OnStartAsync, so the hook already sees the agent as running.
            // If the hook throws, Status becomes Error and the exception is rethrown to the
            // caller.
            Status = AgentStatus.Running;
            
            try
            {
                await OnStartAsync(cancellationToken);
                
                Logger.LogInformation("✅ Agent {AgentName} started successfully", AgentName);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "❌ Failed to start agent {AgentName}", AgentName);
                Status = AgentStatus.Error;
                throw;
            }
        }
        
        /// <summary>
        /// Stop the agent's operation
        /// </summary>
        public virtual async Task StopAsync(CancellationToken cancellationToken = default)
        {
            Logger.LogInformation("⏹️ Stopping agent {AgentName}", AgentName);
            // Stopping has no status guard and is allowed from any state. If OnStopAsync throws,
            // Status stays ShuttingDown and the exception is rethrown.
            Status = AgentStatus.ShuttingDown;
            
            try
            {
                // The token is cancelled before the hook runs, so work tied to it is signalled
                // first. A second stop calls Cancel again, which has no further effect.
                ShutdownTokenSource.Cancel();
                await OnStopAsync(cancellationToken);
                
                Status = AgentStatus.Stopped;
                Logger.LogInformation("✅ Agent {AgentName} stopped successfully", AgentName);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "❌ Error stopping agent {AgentName}", AgentName);
                throw;
            }
        }
        
        /// <summary>
        /// Check agent health
        /// </summary>
        public virtual async Task<AgentHealthStatus> GetHealthAsync(CancellationToken cancellationToken = default)
        {
            // IsHealthy depends only on this agent's own Status being Ready or Running.
            // LastActivity is DateTime.MinValue when nothing has been recorded. From the derived
            // report, only Metrics and Issues are merged below; its IsHealthy, Status and
            // LastActivity are ignored.
            var health = new AgentHealthStatus
            {
                Status = Status,
                IsHealthy = Status == AgentStatus.Running || Status == AgentStatus.Ready,
                LastActivity = EpisodicMemory.GetLastActivityTime()
            };
            
            // Check infrastructure services health (Model, RAG, Security)
            health.DependentServices = await CheckInfrastructureServicesHealthAsync();
            
            // Get agent-specific health
            var agentHealth = await OnGetHealthAsync(cancellationToken);
            
            foreach (var metric in agentHealth.Metrics)
            {
                // Indexer assignment, so a derived metric whose key already exists replaces the
                // existing value instead of throwing.
                health.Metrics[metric.Key] = metric.Value;
            }
            
            health.Issues.AddRange(agentHealth.Issues);
            
            return health;
        }
        
        /// <summary>
        /// Process a request through the agent
        /// </summary>
        public async Task<AgentResponse> ProcessRequestAsync(
            Models.AgentContext request,
            CancellationToken cancellationToken = default)
        {
            var startTime = DateTime.UtcNow;
            // This object survives only on the validation-failure and exception-before-handler
            // paths. On the normal path the derived class's response replaces it entirely, so
            // RequestId then comes from whatever the derived handler set.
            var response = new AgentResponse { RequestId = request.ContextId };
            
            try
            {
                Logger.LogInformation("🎯 Processing request {RequestId} for operation {Operation}", 
                    request.ContextId, request.Request.Operation);
                
                // Validate request
                var validation = await ValidateRequestAsync(request);
                if (!validation.IsValid)
                {
                    response.Success = false;
                    response.Errors.AddRange(validation.Errors);
                    // Validation failures return before the metadata block. Such a response
                    // carries no AgentMetadata, and no activity or metric is recorded for it.
                    return response;
                }
                
                // Process request through derived class
                response = await OnProcessRequestAsync(request, cancellationToken);
                
                // Record activity in episodic memory
                await RecordActivityAsync(new AgentActivity
                {
                    Operation = request.Request.Operation,
                    UserId = request.UserId,
                    Input = request.Request.Parameters,
                    Output = response.Data,
                    Success = response.Success,
                    Duration = DateTime.UtcNow - startTime,
                    Context = request.Metadata.ToDictionary(kv => kv.Key, kv => kv.Value?.ToString() ?? string.Empty)
                });
                
                // Record metrics (conditional - only if MetricsService available)
                await RecordMetricDynamicAsync($"{AgentName}.{request.Request.Operation}",
                    (DateTime.UtcNow - startTime).TotalMilliseconds,
                    new Dictionary<string, string>
                    {
                        ["AgentType"] = Type.ToString(),
                        ["Operation"] = request.Request.Operation,
                        ["Success"] = response.Success.ToString()
                    });
                
                // Logged whenever the derived call returns, whatever its Success value. This
                // message therefore also appears for responses the derived class marked as failed.
                Logger.LogInformation("✅ Request {RequestId} processed successfully in {Duration}ms",
                    request.ContextId, (DateTime.UtcNow - startTime).TotalMilliseconds);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "❌ Error processing request {RequestId}", request.ContextId);
                // Catches exceptions from validation, the derived handler, building the activity
                // context, and memory recording. If the exception came after
                // OnProcessRequestAsync, the derived response is kept, with Success forced to
                // false and the message appended to its Errors.
                response.Success = false;
                response.Errors.Add(ex.Message);
            }
            
            // Written on the success and exception paths, overwriting any metadata the derived
            // class set. AgentId and Version on these responses therefore come from this base
            // class. ProcessingTime is measured from the start of this method, so it includes
            // validation and recording.
            response.Metadata = new AgentMetadata
            {
                AgentId = AgentId,
                AgentVersion = Version,
                Timestamp = DateTime.UtcNow,
                ProcessingTime = DateTime.UtcNow - startTime
            };
            
            return response;
        }
        
        /// <summary>
        /// Record feedback from users
        /// </summary>
        public virtual async Task RecordFeedbackAsync(
            AgentFeedback feedback,
            CancellationToken cancellationToken = default)
        {
            Logger.LogInformation("👍 Recording feedback for request {RequestId}: {Type} (Rating: {Rating})",
                feedback.RequestId, feedback.Type, feedback.Rating);
            
            // Storage, the RLHF step and the derived hook run in that order.
            // StoreFeedbackDynamicAsync swallows its own failures, so an exception reaching the
            // catch comes from the RLHF step or the derived hook; it is logged and rethrown.
            try
            {
                // Store feedback in data service (conditional - only if service available)
                await StoreFeedbackDynamicAsync(feedback);
                
                // Process RLHF feedback if available (conditional)
                await ProcessRLHFFeedbackDynamicAsync(feedback);
                
                // Let derived class handle specific feedback processing
                await OnRecordFeedbackAsync(feedback, cancellationToken);
                
                Logger.LogInformation("✅ Feedback recorded successfully");
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "❌ Error recording feedback");
                throw;
            }
        }
        
        /// <summary>
        /// Get activity history for this agent
        /// </summary>
        public virtual async Task<IEnumerable<AgentActivity>> GetActivityHistoryAsync(
            int limit = 100,
            CancellationToken cancellationToken = default)
        {
            // Runs synchronously. EpisodicMemory returns a new list sorted newest first, so
            // callers can enumerate it while new activities are being recorded.
            return await Task.FromResult(EpisodicMemory.GetRecentActivities(limit));
        }

        /// <summary>
        /// Override this method to handle component-specific initialization
        /// </summary>
        protected virtual Task<AgentInitializationResult> OnInitializeAsync(
            AgentConfiguration configuration,
            CancellationToken cancellationToken)
        {
            // The default reports success with no errors, so an agent without its own setup goes
            // straight on to fetching capabilities.
            return Task.FromResult(new AgentInitializationResult { Success = true });
        }
        
        /// <summary>
        /// Override this method to handle component-specific startup
        /// </summary>
        protected virtual Task OnStartAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Override this method to handle component-specific shutdown
        /// </summary>
        protected virtual Task OnStopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Override this method to provide component-specific health information
        /// </summary>
        protected virtual Task<AgentHealthStatus> OnGetHealthAsync(CancellationToken cancellationToken)
        {
            // Reports no metrics or issues of its own. GetHealthAsync keeps only those two parts,
            // so the IsHealthy and LastActivity set here never reach a caller of GetHealthAsync.
            return Task.FromResult(new AgentHealthStatus
            {
                Status = Status,
                IsHealthy = true,
                LastActivity = DateTime.UtcNow
            });
        }
        
        /// <summary>
        /// Override this method to handle component-specific feedback processing
        /// </summary>
        protected virtual Task OnRecordFeedbackAsync(AgentFeedback feedback, CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
        
        // ==================== Conditional Service Integration Methods ====================
        
        /// <summary>
        /// Dynamically validate security context using reflection (only if SecurityService is available)
        /// </summary>
        protected virtual async Task<bool> ValidateSecurityContextDynamicAsync(Core.Agents.SecurityContext context)
        {
            try
            {
                // Try to get SecurityService via reflection
                var securityServiceType = ResolveType("SyleRen.SecurityService.ISecurityService");
                // If the type cannot be resolved or is not registered, the method returns true and
                // validation is skipped. If the runtime type has no public ValidateTokenAsync
                // method, it also returns true. Otherwise the result is the method's awaited bool.
                var securityService = securityServiceType != null
                    ? ServiceProvider.GetService(securityServiceType)
                    : null;
                if (securityService == null)
                {
                    Logger.LogWarning("SecurityService not registered - skipping validation");
                    return true; // Skip if no security service
                }
                
                var validateMethod = securityService.GetType().GetMethod("ValidateTokenAsync");
                if (validateMethod == null)
                {
                    return true;
                }
                
                // Invoked with the token as its only argument. An ambiguous overload, a wrong
                // parameter count, a return type that is not Task<bool>, a null context or a throw
                // inside the call all end in the catch, which returns false and fails
                // initialization.
                var task = (Task<bool>)validateMethod.Invoke(securityService, new object[] { context.Token });
                return await task;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error validating security context");
                return false;
            }
        }
        
        /// <summary>
        /// Dynamically log audit event using reflection (only if AuditService is available)
        /// </summary>
        protected virtual async Task LogAuditEventDynamicAsync(string eventType, Dictionary<string, object> details)
        {
            try
            {
                // Returns silently when the audit service is absent. Events are never queued or
                // retried.
                var auditService = GetServiceByName("SyleRen.AuditService.IAuditService");
                if (auditService == null)
                {
                    return;
                }
                
                // Create audit event via reflection
                var auditEventType = ResolveType("SyleRen.AuditService.Models.AuditEvent");
                if (auditEventType != null)
                {
                    // Needs a public parameterless constructor; otherwise CreateInstance throws
                    // and the failure becomes a warning. A property missing on the event type is
                    // skipped by the null-conditional call, while a property with an incompatible
                    // type throws and is caught.
                    var auditEvent = Activator.CreateInstance(auditEventType);
                    auditEventType.GetProperty("EventType")?.SetValue(auditEvent, eventType);
                    auditEventType.GetProperty("AgentId")?.SetValue(auditEvent, AgentId);
                    auditEventType.GetProperty("Timestamp")?.SetValue(auditEvent, DateTime.UtcNow);
                    auditEventType.GetProperty("Details")?.SetValue(auditEvent, details);
                    
                    var logMethod = auditService.GetType().GetMethod("LogEventAsync");
                    if (logMethod != null)
                    {
                        // The returned Task is awaited inside the try, so an asynchronous failure
                        // inside the audit service is also only logged as a warning.
                        var task = (Task)logMethod.Invoke(auditService, new[] { auditEvent });
                        await task;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to log audit event (service may not be registered)");
            }
        }
        
        /// <summary>
        /// Dynamically record metric using reflection (only if MetricsService is available)
        /// </summary>
        protected virtual async Task RecordMetricDynamicAsync(string name, double value, Dictionary<string, string> tags)
        {
            try
            {
                // Called from ProcessRequestAsync with a name such as ReportAgent.Summarize, the
                // elapsed milliseconds as the value (for example 12.5), and tags whose Success
                // value is the bool text True or False.
                var metricsService = GetServiceByName("SyleRen.MetricsService.IMetricsService");
                if (metricsService == null)
                {
                    return;
                }
                
                var metricType = ResolveType("SyleRen.MetricsService.Models.Metric");
                if (metricType != null)
                {
                    // Builds the metric object the same way as the audit event. Missing properties
                    // are skipped, and any reflection or service failure becomes a warning rather
                    // than failing the request.
                    var metric = Activator.CreateInstance(metricType);
                    metricType.GetProperty("Name")?.SetValue(metric, name);
                    metricType.GetProperty("Value")?.SetValue(metric, value);
                    metricType.GetProperty("Timestamp")?.SetValue(metric, DateTime.UtcNow);
                    metricType.GetProperty("Tags")?.SetValue(metric, tags);
                    
                    var recordMethod = metricsService.GetType().GetMethod("RecordMetricAsync");
                    if (recordMethod != null)
                    {
                        var task = (Task)recordMethod.Invoke(metricsService, new[] { metric });
                        await task;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to record metric (service may not be registered)");
            }
        }
        
        /// <summary>
        /// Dynamically store feedback using reflection
        /// </summary>
        protected virtual async Task StoreFeedbackDynamicAsync(AgentFeedback feedback)
        {
            try
            {
                var dataService = GetServiceByName("SyleRen.DataService.IDataService");
                if (dataService == null)
                {
                    return;
                }
                
                // The AgentFeedback instance is passed as-is, so the target method must accept
                // that exact type. If the method is not found, the call does nothing.
                var storeMethod = dataService.GetType().GetMethod("StoreFeedbackAsync");
                if (storeMethod != null)
                {
                    var task = (Task)storeMethod.Invoke(dataService, new object[] { feedback });
                    await task;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to store feedback");
            }
        }
        
        /// <summary>
        /// RLHF feedback processing; feedback is persisted via StoreFeedbackDynamicAsync
        /// </summary>
        protected virtual Task ProcessRLHFFeedbackDynamicAsync(AgentFeedback feedback)
        {
            // Performs no work and always completes. Overriding it is the place to add RLHF
            // processing, which runs after storage and before OnRecordFeedbackAsync.
            Logger.LogDebug("RLHF feedback processing is a no-op — feedback persisted via StoreFeedbackDynamicAsync to DataService");
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Validate an incoming request
        /// </summary>
        protected virtual async Task<RequestValidationResult> ValidateRequestAsync(Models.AgentContext request)
        {
            var result = new RequestValidationResult { IsValid = true };
            
            // Only Operation is checked. Null and empty strings fail, while whitespace such as a
            // single space passes.
            if (string.IsNullOrEmpty(request.Request.Operation))
            {
                result.IsValid = false;
                result.Errors.Add("Operation is required");
            }
            
            return await Task.FromResult(result);
        }
        
        /// <summary>
        /// Initialize episodic memory
        /// </summary>
        protected virtual Task InitializeEpisodicMemoryAsync(CancellationToken cancellationToken)
        {
            // Replaces the memory with a new empty one. Re-initializing therefore discards earlier
            // activity, and GetLastActivityTime returns DateTime.MinValue until the next request
            // is recorded.
            EpisodicMemory = new EpisodicMemory();
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Record activity in episodic memory
        /// </summary>
        protected virtual async Task RecordActivityAsync(AgentActivity activity)
        {
            // The in-memory record happens first and outside the try, so it is kept even when the
            // data service is absent or fails. A failure to persist the activity is only a
            // warning.
            EpisodicMemory.RecordActivity(activity);
            
            // Optionally store in data service (conditional)
            try
            {
                var dataService = GetServiceByName("SyleRen.DataService.IDataService");
                if (dataService != null)
                {
                    var storeMethod = dataService.GetType().GetMethod("StoreActivityAsync");
                    if (storeMethod != null)
                    {
                        var task = (Task)storeMethod.Invoke(dataService, new object[] { activity });
                        await task;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to store activity");
            }
        }
        
        /// <summary>
        /// Check health of infrastructure services (Model, RAG, Security)
        /// </summary>
        protected virtual async Task<Dictionary<string, ServiceHealthInfo>> CheckInfrastructureServicesHealthAsync()
        {
            // Keys are ModelService, RAGService and SecurityService. A service that cannot be
            // found adds no entry, so an empty dictionary means none were found, not that all of
            // them failed.
            var services = new Dictionary<string, ServiceHealthInfo>();
            
            // Check Model Service
            await CheckServiceHealthDynamic(services, "ModelService", 
                "SyleRen.ModelService.IModelInferenceService");
            
            // Check RAG Service
            await CheckServiceHealthDynamic(services, "RAGService", 
                "SyleRen.RAGService.IRAGService");
            
            // Check Security Service
            await CheckServiceHealthDynamic(services, "SecurityService", 
                "SyleRen.SecurityService.ISecurityService");
            
            return services;
        }

        /// <summary>
        /// Dynamically check health of a service using reflection (loose coupling)
        /// </summary>
        private async Task CheckServiceHealthDynamic(Dictionary<string, ServiceHealthInfo> services, 
                                                      string serviceName, string typeName)
        {
            try
            {
                // Unlike ResolveType, this lookup does not scan loaded assemblies. An unqualified
                // name outside the calling assembly and the core library is skipped and leaves no
                // entry.
                var serviceType = System.Type.GetType(typeName);
                if (serviceType == null)
                {
                    return; // Service project not referenced
                }

                var service = ServiceProvider.GetService(serviceType);
                if (service == null)
                {
                    return; // Service not registered
                }

                // The method is looked up on the resolved service type, not on the instance's
                // runtime type. It is invoked with no arguments and must return Task<bool>; any
                // mismatch or throw produces an entry with IsAvailable false and the exception
                // message.
                var getHealthMethod = serviceType.GetMethod("GetHealthAsync");
                if (getHealthMethod != null)
                {
                    var task = (Task<bool>)getHealthMethod.Invoke(service, null);
                    var isHealthy = await task;

                    services[serviceName] = new ServiceHealthInfo
                    {
                        ServiceName = serviceName,
                        IsAvailable = isHealthy,
                        LastChecked = DateTime.UtcNow,
                        Message = isHealthy ? "Healthy" : "Unhealthy"
                    };
                }
            }
            catch (Exception ex)
            {
                services[serviceName] = new ServiceHealthInfo
                {
                    ServiceName = serviceName,
                    IsAvailable = false,
                    LastChecked = DateTime.UtcNow,
                    Message = ex.Message
                };
            }
        }
    }
    
    /// <summary>
    /// Episodic memory for storing agent activities
    /// </summary>
    public class EpisodicMemory
    {
        /// <summary>
        /// Activities are kept in insertion order. Every read and write takes _lock, so concurrent
        /// requests can record activities safely alongside health and history reads.
        /// </summary>
        private readonly List<AgentActivity> _activities = new();
        private const int MaxActivitiesInMemory = 1000;
        private readonly object _lock = new();
        
        public void RecordActivity(AgentActivity activity)
        {
            lock (_lock)
            {
                _activities.Add(activity);
                
                // Keep memory size under control
                if (_activities.Count > MaxActivitiesInMemory)
                {
                    // Caps the list at 1000 entries. Adding the 1001st activity removes the
                    // earliest inserted one, which is the oldest by Timestamp only if activities
                    // arrive in time order.
                    _activities.RemoveAt(0);
                }
            }
        }
        
        public List<AgentActivity> GetRecentActivities(int limit)
        {
            lock (_lock)
            {
                // Sorts a copy by Timestamp, newest first, then takes limit items. A limit of zero
                // or less gives an empty list, and a limit of 5 with 3 stored activities returns
                // all 3.
                return _activities
                    .OrderByDescending(a => a.Timestamp)
                    .Take(limit)
                    .ToList();
            }
        }
        
        public DateTime GetLastActivityTime()
        {
            lock (_lock)
            {
                // Uses the maximum Timestamp rather than the last inserted item. Returns
                // DateTime.MinValue when nothing has been recorded.
                return _activities.Any() 
                    ? _activities.Max(a => a.Timestamp) 
                    : DateTime.MinValue;
            }
        }
    }
}
