using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SyleRen.Core.Models.Deployments;
using SyleRen.Core.Models.Inference;
using SyleRen.Core.Models.Metrics;
using SyleRen.Core.Models.Testing;
using SyleRen.Core.RequestResponse.Model;

namespace SyleRen.Core.Services.Interfaces;

/// <summary>
/// Interface for managing semiconductor-specific ML models including deployment,
/// monitoring, and inference capabilities
/// </summary>
public interface ISemiconductorModelService
{
    #region Model Deployment

    /// <summary>
    /// Deploy a model to a semiconductor environment
    /// </summary>
    Task<ModelDeployment> DeployModel(ModelDeploymentRequest request);

    /// <summary>
    /// Undeploy a model from semiconductor environment
    /// </summary>
    Task<bool> UndeployModel(string deploymentId);

    /// <summary>
    /// Update model version for an existing deployment
    /// </summary>
    Task<ModelDeployment> UpdateModelVersion(string deploymentId, string newModelId);

    /// <summary>
    /// Rollback to previous model version
    /// </summary>
    Task<bool> RollbackModel(string deploymentId, string previousVersion);

    /// <summary>
    /// Get all active model deployments
    /// </summary>
    Task<List<ModelDeployment>> GetActiveDeployments();

    #endregion

    #region Performance Monitoring

    /// <summary>
    /// Get real-time performance metrics for a model
    /// </summary>
    Task<ModelMetrics> GetModelPerformanceMetrics(string deploymentId, TimeSpan? timeRange = null);

    /// <summary>
    /// Record inference metrics for monitoring
    /// </summary>
    Task<bool> RecordInferenceMetrics(InferenceMetrics metrics);

    /// <summary>
    /// Get performance alerts for deployed models
    /// </summary>
    Task<List<PerformanceAlert>> GetPerformanceAlerts(string? deploymentId = null);

    #endregion

    #region A/B Testing

    /// <summary>
    /// Create A/B test between two model versions
    /// </summary>
    Task<ABTest> CreateABTest(ABTestConfig config);

    /// <summary>
    /// Update A/B test traffic split
    /// </summary>
    Task<bool> UpdateABTestTraffic(string testId, Dictionary<string, double> trafficSplit);

    /// <summary>
    /// Get A/B test results and statistical analysis
    /// </summary>
    Task<ABTestResults> GetABTestResults(string testId);

    /// <summary>
    /// Complete A/B test and make decision
    /// </summary>
    Task<bool> EndABTest(string testId, string winningVariant);

    #endregion

    #region API Management

    /// <summary>
    /// Process an inference request
    /// </summary>
    Task<ModelResponse> InferenceRequest(InferenceRequest request);

    /// <summary>
    /// Get available endpoints
    /// </summary>
    Task<List<ModelEndpoint>> GetAvailableEndpoints();

    /// <summary>
    /// Get load balancing statistics
    /// </summary>
    Task<LoadBalancingStats> GetLoadBalancingStats();

    /// <summary>
    /// Scale model instances up or down
    /// </summary>
    Task<bool> ScaleModel(string deploymentId, int instanceCount);

    #endregion
}
