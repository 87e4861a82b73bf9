// Runs the three examples of src/Examples on a real EquipmentProfileLoader
// (profiles shipped in 002_SyleRenCore/Data/Equipment/Profiles).
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyleRen.Core.Services;
using SyleRen.Examples;
using static SyleRen.Examples.EquipmentProfileIntegrationExample;

// Console logging is added to the same collection before RegisterServices adds the example's
// services, so the logger requested below comes from the one provider built next.
var services = new ServiceCollection().AddLogging(b => b.AddSimpleConsole(o => o.SingleLine = true));
RegisterServices(services);
// The provider is disposed when the top-level program ends, and that also disposes the services it
// created.
using var provider = services.BuildServiceProvider();
// GetRequiredService throws if RegisterServices did not register the loader, so a missing
// registration stops the run here.
var loader = provider.GetRequiredService<EquipmentProfileLoader>();
Console.WriteLine($"Available profiles: {string.Join(", ", loader.GetAvailableProfiles())}");

// EquipmentProfileIntegrationExample
var training = new MyTrainingService(loader, provider.GetRequiredService<ILogger<MyTrainingService>>());
Console.WriteLine($"Training service warning: {training.GetSafetyWarning()}");
Console.WriteLine($"Follow-ups for 'teach point': {string.Join(", ", training.GetFollowUpTopics("teach point"))}");
// The colon is the configuration section separator, so this in-memory entry reads as ProfileId
// inside an EquipmentProfile section, the same shape an appsettings file would give to
// LoadFromAppSettings.
var config = new ConfigurationBuilder()
    .AddInMemoryCollection(new Dictionary<string, string?> { ["EquipmentProfile:ProfileId"] = "cvd-chamber" })
    .Build();
new ProfileFromConfig().LoadFromAppSettings(config, loader);

// MultiEquipmentExample
var fab = new MultiEquipmentExample(loader);
foreach (var toolId in new[] { "LITHO-001", "CVD-001", "ETCH-001", "PVD-001" })
    Console.WriteLine($"{toolId}: {fab.GetSafetyWarning(toolId)}");

// BeforeAfterComparison
Console.WriteLine($"Before: {new BeforeAfterComparison.OldRAGSettings().RobotSafetyWarning}");
var after = new BeforeAfterComparison.NewRAGSettings(loader);
Console.WriteLine($"After:  {after.MaterialHandlerWarning} (terms: {string.Join(", ", after.ImportantTerms)})");
