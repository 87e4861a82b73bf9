namespace SyleRen.Core.Models;

/// <summary>
/// Contents of Config/ServiceRegistry.json, read by <see cref="ServiceRegistryLoader"/>.
/// </summary>
public class ServiceRegistry
{
    public List<AgentDefinition> Agents { get; set; } = new();
    public List<ServiceDefinition> Services { get; set; } = new();
    public GlobalConfiguration? GlobalConfiguration { get; set; }
}

/// <summary>An agent listed in the service registry.</summary>
public class AgentDefinition
{
    public string AgentId { get; set; } = string.Empty;
}

/// <summary>A service listed in the service registry.</summary>
public class ServiceDefinition
{
    public string Name { get; set; } = string.Empty;
}

/// <summary>Settings shared by every service in the registry.</summary>
public class GlobalConfiguration
{
    public string? EquipmentId { get; set; }
}
