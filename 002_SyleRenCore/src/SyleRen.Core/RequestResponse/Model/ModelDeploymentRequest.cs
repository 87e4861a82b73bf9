/*
 * Describes a request to deploy a model. ModelId and DeploymentName are Required, so under default
 * validation their empty-string defaults are rejected unless set. Environment defaults to
 * production, InstanceCount to 1 within a validated 1 to 100 range, and Tags starts empty.
 */
using System.ComponentModel.DataAnnotations;

namespace SyleRen.Core.RequestResponse.Model;

/// <summary>
/// Model deployment request
/// </summary>
public class ModelDeploymentRequest
{
    [Required]
    public string ModelId { get; set; } = "";

    [Required]
    [StringLength(100)]
    public string DeploymentName { get; set; } = "";

    public string Environment { get; set; } = "production";

    [Range(1, 100)]
    public int InstanceCount { get; set; } = 1;

    public Dictionary<string, object>? Configuration { get; set; }
    public Models.Deployments.AutoScalingConfig? AutoScaling { get; set; }
    public Models.Deployments.DeploymentResources? Resources { get; set; }
    public List<string> Tags { get; set; } = new();
}
