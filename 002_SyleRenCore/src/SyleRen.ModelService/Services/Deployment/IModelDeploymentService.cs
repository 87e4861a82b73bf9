using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SyleRen.Core.Models;
using SyleRen.Core.Models.Deployments;
using SyleRen.Core.Models.Metrics;
using SyleRen.Core.RequestResponse.Model;

namespace SyleRen.ModelService.Services.Deployment;

/// <summary>
/// Service interface for semiconductor model deployment management
/// </summary>
public interface IModelDeploymentService
{
    /// <summary>
    /// Deploy a model to semiconductor production environment
    /// </summary>
    /// <param name="modelId">Model identifier</param>
    /// <param name="deploymentName">Deployment name</param>
    /// <param name="environment">Target environment</param>
    /// <returns>Deployment result</returns>
    Task<ServiceResponse<ModelDeployment>> DeployModelAsync(string modelId, string deploymentName, string environment = "production");

    /// <summary>
    /// Deploy a model using semiconductor deployment request model
    /// </summary>
    /// <param name="request">Deployment request</param>
    /// <returns>Deployment result</returns>
    Task<ServiceResponse<ModelDeployment>> DeployModelAsync(ModelDeploymentRequest request);

    /// <summary>
    /// Undeploy a model from semiconductor production
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <returns>Undeploy result</returns>
    Task<ServiceResponse<bool>> UndeployModelAsync(string deploymentId);

    /// <summary>
    /// Update model version in semiconductor deployment
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <param name="newModelId">New model version</param>
    /// <returns>Update result</returns>
    Task<ServiceResponse<ModelDeployment>> UpdateModelVersionAsync(string deploymentId, string newModelId);

    /// <summary>
    /// Rollback model to previous version in semiconductor deployment
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <param name="previousVersion">Previous model version</param>
    /// <returns>Rollback result</returns>
    Task<ServiceResponse<bool>> RollbackModelAsync(string deploymentId, string? previousVersion = null);

    /// <summary>
    /// Get all active semiconductor deployments
    /// </summary>
    /// <returns>List of active deployments</returns>
    Task<ServiceResponse<List<ModelDeployment>>> GetActiveDeploymentsAsync();

    /// <summary>
    /// Get deployments by environment (semiconductor-specific)
    /// </summary>
    /// <param name="environment">Environment filter</param>
    /// <returns>Filtered deployments</returns>
    Task<ServiceResponse<List<ModelDeployment>>> GetDeploymentsByEnvironmentAsync(string environment);

    /// <summary>
    /// Get deployment status with semiconductor context
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <returns>Deployment status</returns>
    Task<ServiceResponse<ModelDeployment>> GetDeploymentAsync(string deploymentId);

    /// <summary>
    /// Scale semiconductor model deployment based on demand
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <param name="instanceCount">Target instance count</param>
    /// <returns>Scaling result</returns>
    Task<ServiceResponse<bool>> ScaleDeploymentAsync(string deploymentId, int instanceCount);

    /// <summary>
    /// Check semiconductor deployment health status
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <returns>Deployment health</returns>
    Task<ServiceResponse<DeploymentHealth>> CheckDeploymentHealthAsync(string deploymentId);

    /// <summary>
    /// Get semiconductor deployment metrics
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <param name="timeRange">Time range for metrics</param>
    /// <returns>Deployment metrics</returns>
    Task<ServiceResponse<List<ModelMetrics>>> GetDeploymentMetricsAsync(string deploymentId, TimeSpan? timeRange = null);

    /// <summary>
    /// Perform emergency stop for critical semiconductor deployment
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <param name="reason">Reason for emergency stop</param>
    /// <returns>Emergency stop result</returns>
    Task<ServiceResponse<bool>> EmergencyStopAsync(string deploymentId, string reason);

    /// <summary>
    /// Re-enable a deployment after emergency stop
    /// </summary>
    /// <param name="deploymentId">Deployment identifier</param>
    /// <param name="verifiedBy">Verified by equipment controls engineer</param>
    /// <returns>Re-enable result</returns>
    Task<ServiceResponse<bool>> ReenableDeploymentAsync(string deploymentId, string verifiedBy);
}
