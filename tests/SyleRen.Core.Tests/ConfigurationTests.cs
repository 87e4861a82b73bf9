/*
 * Checks three configuration readers against a temporary root created per test and removed in
 * Dispose. ConfigReader is redirected through its static ProgramDataRoot: it first loads embedded
 * defaults and writes them to disk, then reloads from hand-written XML. ServiceRegistryLoader is
 * pointed at a Bin folder whose parent holds Config/ServiceRegistry.json, and
 * EquipmentProfileLoader reads its shipped profiles, returns a cached instance on a repeat load
 * and falls back to a generic profile.
 */
using Microsoft.Extensions.Logging.Abstractions;
using SyleRen.Core.Configuration;
using SyleRen.Core.Models;
using SyleRen.Core.Services;

public sealed class ConfigurationTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own directory.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("syleren-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void ConfigReaderFallsBackToDefaultsThenReadsItsXml()
    {
        // ProgramDataRoot is static, so this value stays in effect for later code in the same
        // process.
        ConfigReader.ProgramDataRoot = _root;
        var runtimeConfig = Path.Combine(_root, "GARNONEX", "SyleRen", "Config", "SyleRen_Config.xml");

        // No file exists under the root yet, so the reader uses the defaults and reports that as
        // its loaded path.
        ConfigReader.ReloadConfiguration();
        Assert.Equal("(embedded defaults)", ConfigReader.LoadedConfigPath);
        Assert.Equal(["SecurityService", "ModelService"], ConfigReader.Config.Services.Select(s => s.Name));
        Assert.True(File.Exists(runtimeConfig)); // defaults are saved for the next start

        File.WriteAllText(runtimeConfig, """
            <SyleRenConfig>
              <Services>
                <Service critical="true"><Name>RagService</Name><Port>5004</Port><StartupPriority>2</StartupPriority>
                  <Dependencies><Dependency>ModelService</Dependency></Dependencies></Service>
              </Services>
              <Agents><Agent><Name>AlarmAgent</Name><Enabled>true</Enabled><Configuration><MaxResults>5</MaxResults></Configuration></Agent></Agents>
              <Ollama><BaseUrl>http://127.0.0.1:11434</BaseUrl><TimeoutSeconds>20</TimeoutSeconds></Ollama>
              <Logging><LogLevel default="Debug" /><RetentionDays>7</RetentionDays></Logging>
              <Security><JwtExpiryHours>2</JwtExpiryHours></Security>
            </SyleRenConfig>
            """);
        // The reload picks up the file; settings absent from the XML, such as Ollama MaxRetries,
        // keep their default value of 3.
        ConfigReader.ReloadConfiguration();
        var config = ConfigReader.Config;
        Assert.Equal(runtimeConfig, ConfigReader.LoadedConfigPath);
        var rag = Assert.Single(config.GetCriticalServices());
        // StartupPriority maps to Priority, and the critical attribute decides whether a service
        // is returned by GetCriticalServices.
        Assert.Equal(("RagService", 5004, 2, "ModelService"), (rag.Name, rag.Port, rag.Priority, rag.Dependencies.Single()));
        // Child elements of an agent's Configuration become string values keyed by element name,
        // so "5" stays text.
        Assert.Equal("5", config.GetEnabledAgents().Single().Configuration["MaxResults"]);
        Assert.Equal(("http://127.0.0.1:11434", 20, 3), (config.Ollama.BaseUrl, config.Ollama.TimeoutSeconds, config.Ollama.MaxRetries));
        // The default attribute of LogLevel becomes LogLevel, and RetentionDays becomes
        // RetainLogDays.
        Assert.Equal(("Debug", 7, 2), (config.Logging.LogLevel, config.Logging.RetainLogDays, config.Security.JwtExpiryHours));
    }

    [Fact]
    public void ServiceRegistryLoaderReadsThePublishLayout()
    {
        Directory.CreateDirectory(Path.Combine(_root, "Bin"));
        Directory.CreateDirectory(Path.Combine(_root, "Config"));
        File.WriteAllText(Path.Combine(_root, "Config", "ServiceRegistry.json"), """
            { "Agents": [ { "AgentId": "alarm-agent" } ],
              "Services": [ { "Name": "ModelService" } ],
              "GlobalConfiguration": { "EquipmentId": "ETCH-07" } }
            """);
        var bin = Path.Combine(_root, "Bin");

        // The publish root is the parent of the Bin folder passed in.
        Assert.Equal(_root, ServiceRegistryLoader.PublishPath(bin));
        // Agent ids and service names are matched regardless of case.
        Assert.NotNull(ServiceRegistryLoader.FindAgent("ALARM-AGENT", bin));
        Assert.NotNull(ServiceRegistryLoader.FindService("modelservice", bin));
        Assert.Null(ServiceRegistryLoader.FindService("Missing", bin));
        Assert.Equal("ETCH-07", ServiceRegistryLoader.GetEquipmentId(bin));
        // Only the file name of the given path is kept and placed under Data in the publish root,
        // so "x/models.db" becomes <root>/Data/models.db.
        Assert.Equal(Path.Combine(_root, "Data", "models.db"), ServiceRegistryLoader.ResolveDatabasePath("x/models.db", bin));

        File.WriteAllText(Path.Combine(_root, "Config", "ServiceRegistry.json"), "{ not json");
        // An unparseable registry does not throw; the equipment id falls back to TOOL-001.
        Assert.Equal("TOOL-001", ServiceRegistryLoader.GetEquipmentId(bin));
    }

    [Fact]
    public void EquipmentProfileLoaderReadsShippedProfilesWithGenericFallback()
    {
        var loader = new EquipmentProfileLoader(NullLogger<EquipmentProfileLoader>.Instance);

        // Superset allows the shipped set to include more profiles than these three.
        Assert.Superset(new HashSet<string> { "lithography-robot", "cvd-chamber", "etch-chamber" }, loader.GetAvailableProfiles().ToHashSet());
        var etch = loader.LoadProfile("etch-chamber");
        Assert.Equal(("etch-chamber", "Plasma Etch Chamber"), (etch.ProfileId, etch.DisplayName));
        // The same instance comes back on a second load, so profiles are cached by id.
        Assert.Same(etch, loader.LoadProfile("etch-chamber"));
        // An unknown id yields the generic profile rather than null or an exception.
        Assert.Equal("generic", loader.LoadProfile("no-such-tool").ProfileId);
    }
}
