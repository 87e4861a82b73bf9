/*
 * Builds the service container for the back end and seeds the JSON template store.
 * BuildServiceProvider reads optional settings, picks a data directory and registers the store,
 * services and controllers; it also initialises MessageDescriptionCatalog as a side effect.
 * InitializeStore should run afterwards against the built provider. It seeds every stream when the
 * store is empty; otherwise it re-seeds only the streams that are absent or whose marker templates
 * look out of date. Each seed runs in isolation, so one failure is logged and the rest continue.
 */
using FactoryHostBackEnd.Controllers;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Interfaces;
using FactoryHostBackEnd.Services;
using GarnoNex.SECSHost.Licensing;
using FactoryHostBackEnd.Messaging;
using FactoryHostBackEnd.Models;
using FactoryHostBackEnd.Helpers;
using GarnoNex.SECSHost.Helpers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace GarnoNex.SECSHost;

/// <summary>
/// Builds the DI container for the headless SECSHost back end.
///
/// Pure composition: reads <c>SECSHost.appsettings.json</c>, wires
/// everything from FactoryHostBackEnd, and registers the JSON data
/// store.
/// </summary>
public static class Bootstrap
{
    /// <summary>
    /// sharedStoreReadOnly is passed to both the JsonDataStore and MessageDescriptionCatalog, so
    /// the two open the same data directory in the same mode.
    /// </summary>
    public static IServiceProvider BuildServiceProvider(bool sharedStoreReadOnly = false)
    {
        // The settings file is optional, so when it is absent config["DataDirectory"] is null and
        // ResolveDataDirectory falls back to the per-user folder.
        var config = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("SECSHost.appsettings.json", optional: true)
            .Build();

        var services = new ServiceCollection();

        services.AddSingleton<IConfiguration>(config);
        services.AddLogging(logging => logging.SetMinimumLevel(LogLevel.Information));

        var resolvedDataDir = ResolveDataDirectory(config["DataDirectory"]);

        // The store is registered as a ready-made instance, so every scope shares this one object,
        // and the directory already exists when it is built.
        services.AddSingleton(new JsonDataStore(resolvedDataDir, sharedStoreReadOnly));
        // This is a static initialisation that runs while the container is being built, not when a
        // service is resolved, so it needs the directory resolved above.
        MessageDescriptionCatalog.Initialize(resolvedDataDir, sharedStoreReadOnly);
        services.AddSingleton<ISecService, SecsService>();
        services.AddScoped<ISecsMessageService, SecsMessageService>();
        services.AddScoped<ISECSMessageTemplateService, SECSMessageTemplateService>();
        services.AddScoped<ISecsConnectionService, SecsConnectionService>();
        services.AddScoped<IScriptService, ScriptService>();
        services.AddSingleton<IScriptsLicenseService, ScriptsLicenseService>();
        services.AddSingleton<IMcpLicenseService, McpLicenseService>();
        services.AddSingleton<ISecsTrafficBus, SecsTrafficBus>();

        services.AddScoped<ConnectionController>();
        services.AddScoped<SecsMessageController>();
        services.AddScoped<ScriptController>();
        services.AddScoped<ScriptsLicenseController>();
        services.AddScoped<SECSMessageTemplateController>();

        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Only a non-blank rooted path is used as given; a relative value such as "data" is ignored
    /// rather than resolved against the working directory. CreateDirectory does nothing if the
    /// folder already exists, so repeated starts are harmless.
    /// </summary>
    internal static string ResolveDataDirectory(string? configured)
    {
        if (!string.IsNullOrWhiteSpace(configured) && System.IO.Path.IsPathRooted(configured))
        {
            System.IO.Directory.CreateDirectory(configured);
            return configured;
        }
        // The fallback is LocalApplicationData\GarnoNex\SECSHost\data, so each OS user gets a
        // separate store.
        var fallback = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "GarnoNex", "SECSHost", "data");
        System.IO.Directory.CreateDirectory(fallback);
        return fallback;
    }

    /// <summary>
    /// Seed/refresh default SECS templates into the SECSHost data store.
    /// </summary>
    public static void InitializeStore(IServiceProvider provider)
    {
        // A scope is needed because the template service is registered as scoped and cannot be
        // resolved from the root provider.
        using var scope = provider.CreateScope();
        var services = scope.ServiceProvider;
        var logger = services.GetRequiredService<ILogger<object>>();
        var store = services.GetRequiredService<JsonDataStore>();
        try
        {
            // The controller is built directly around the scoped template service, and the shim
            // lets its Initialize methods write into the JSON store.
            var templateController = new SECSMessageTemplateController(
                services.GetRequiredService<ISECSMessageTemplateService>());
            var shim = new TemplateDbShim(store);
            var existingTemplateCount = store.TemplateCount;
            // An empty store gets the full seed; any existing template switches to the selective
            // path, so a store with even one template is never fully re-seeded.
            if (existingTemplateCount == 0)
            {
                logger.LogInformation("No templates found. Initializing all default templates...");
                SeedAll(templateController, shim, logger);
            }
            else
            {
                logger.LogInformation(
                    "Templates already exist ({Count}). Checking for missing stream groups...", existingTemplateCount);
                SeedMissing(templateController, shim, store, logger);
            }
            // GetService returns null instead of throwing when the service is unregistered, so the
            // sample-script seeder may receive null. It runs on both branches.
            var licenseService = services.GetService<IScriptsLicenseService>();
            GarnoNex.SECSHost.Helpers.SampleScriptSeed.EnsureSampleScript(store, licenseService, logger);
        }
        catch (Exception ex)
        {
            // Any failure here is logged and swallowed, so start-up continues with whatever
            // templates were written.
            logger.LogError(ex, "Error initializing store");
        }
    }

    /// <summary>
    /// Each stream group goes through its own RunSeed, so one failing group does not stop the
    /// groups after it. The "missing" and "smoke-init" sets run last.
    /// </summary>
    private static void SeedAll(SECSMessageTemplateController controller, TemplateDbShim shim, ILogger logger)
    {
        RunSeed("S1", logger, () => controller.InitializeS1Templates(shim));
        RunSeed("S2", logger, () => controller.InitializeS2Templates(shim));
        RunSeed("S3", logger, () => controller.InitializeS3Templates(shim));
        RunSeed("S5", logger, () => controller.InitializeS5Templates(shim));
        RunSeed("S6", logger, () => controller.InitializeS6Templates(shim));
        RunSeed("S7", logger, () => controller.InitializeS7Templates(shim));
        RunSeed("S8", logger, () => controller.InitializeS8Templates(shim));
        RunSeed("S12", logger, () => controller.InitializeS12Templates(shim));
        RunSeed("S13", logger, () => controller.InitializeS13Templates(shim));
        RunSeed("S10", logger, () => controller.InitializeS10Templates(shim));
        RunSeed("S14", logger, () => controller.InitializeS14Templates(shim));
        RunSeed("S15", logger, () => controller.InitializeS15Templates(shim));
        RunSeed("S16", logger, () => controller.InitializeS16Templates(shim));
        RunSeed("S17", logger, () => controller.InitializeS17Templates(shim));
        RunSeed("S18", logger, () => controller.InitializeS18Templates(shim));
        RunSeed("S19", logger, () => controller.InitializeS19Templates(shim));
        RunSeed("S20", logger, () => controller.InitializeS20Templates(shim));
        RunSeed("S21", logger, () => controller.InitializeS21Templates(shim));
        RunSeed("missing", logger, () => controller.InitializeMissingTemplates(shim));
        RunSeed("smoke-init", logger, () => controller.InitializeSmokeInitTemplates(shim));
        logger.LogInformation("Default templates initialization complete.");
    }

    /// <summary>
    /// Every stream that is absent is seeded. Some present streams are also re-seeded when a marker
    /// template is missing or its body labels show an older layout.
    /// </summary>
    private static void SeedMissing(SECSMessageTemplateController controller, TemplateDbShim shim, JsonDataStore store, ILogger logger)
    {
        var streams = store.GetTemplateStreams();

        // S1 is re-seeded if S1F19 has no label containing "ATTRID". Because a missing template
        // yields false, a store with stream 1 but no S1F19 also triggers a re-seed.
        if (!streams.Contains(1))
            RunSeed("S1", logger, () => controller.InitializeS1Templates(shim));
        else if (TemplateBodyLabelContains(store, "S1F3", "Equipment Status ID")
            || TemplateBodyLabelContains(store, "S1F19", "Status Variable ID List")
            || !TemplateBodyLabelContains(store, "S1F19", "ATTRID"))
            RunSeed("S1", logger, () => controller.InitializeS1Templates(shim));

        // Any one of the four marker templates lacking its expected label, or being absent,
        // re-seeds S2.
        if (!streams.Contains(2))
            RunSeed("S2", logger, () => controller.InitializeS2Templates(shim));
        else if (!TemplateBodyLabelContains(store, "S2F23", "TRID")
            || !TemplateBodyLabelContains(store, "S2F33", "RPTID")
            || !TemplateBodyLabelContains(store, "S2F35", "CEID")
            || !TemplateBodyLabelContains(store, "S2F37", "CEED"))
            RunSeed("S2", logger, () => controller.InitializeS2Templates(shim));

        // Both parts must hold here, so a missing S3F15 makes the first test false and does not
        // trigger a re-seed.
        if (!streams.Contains(3))
            RunSeed("S3", logger, () => controller.InitializeS3Templates(shim));
        else if (TemplateBodyLabelContains(store, "S3F15", "Data identifier)")
            && !TemplateBodyLabelContains(store, "S3F15", "U4"))
            RunSeed("S3", logger, () => controller.InitializeS3Templates(shim));

        // An existing S5 is refreshed only when its S5F11 ACKC5 item is still typed U1.
        if (!streams.Contains(5))
            RunSeed("S5", logger, () => controller.InitializeS5Templates(shim));
        else if (TemplateUsesLegacyAckc5U1(store))
            RunSeed("S5", logger, () => controller.InitializeS5Templates(shim));

        if (!streams.Contains(6))
            RunSeed("S6", logger, () => controller.InitializeS6Templates(shim));

        if (!streams.Contains(7))
            RunSeed("S7", logger, () => controller.InitializeS7Templates(shim));
        else if (!store.TemplateExists("S7F44"))
            RunSeed("S7", logger, () => controller.InitializeS7Templates(shim));

        if (!streams.Contains(8))
            RunSeed("S8", logger, () => controller.InitializeS8Templates(shim));

        if (!streams.Contains(12))
            RunSeed("S12", logger, () => controller.InitializeS12Templates(shim));

        if (!streams.Contains(13))
            RunSeed("S13", logger, () => controller.InitializeS13Templates(shim));

        if (!streams.Contains(10))
            RunSeed("S10", logger, () => controller.InitializeS10Templates(shim));

        if (!streams.Contains(14))
            RunSeed("S14", logger, () => controller.InitializeS14Templates(shim));

        if (!streams.Contains(15))
            RunSeed("S15", logger, () => controller.InitializeS15Templates(shim));

        // A missing S16F66 re-seeds S16 here and also sets the flag for the "missing" seed further
        // down.
        if (!streams.Contains(16))
            RunSeed("S16", logger, () => controller.InitializeS16Templates(shim));
        else if (!store.TemplateExists("S16F3")
            || !store.TemplateExists("S16F66")
            || TemplateBodyLabelContains(store, "S16F22", "PRJOBSPACE (Available process job space: U4)")
            || TemplateBodyLabelContains(store, "S16F29", "specifier: A"))
            RunSeed("S16", logger, () => controller.InitializeS16Templates(shim));

        if (!streams.Contains(17))
            RunSeed("S17", logger, () => controller.InitializeS17Templates(shim));

        if (!streams.Contains(18))
            RunSeed("S18", logger, () => controller.InitializeS18Templates(shim));

        if (!streams.Contains(19))
            RunSeed("S19", logger, () => controller.InitializeS19Templates(shim));

        if (!streams.Contains(20))
            RunSeed("S20", logger, () => controller.InitializeS20Templates(shim));

        if (!streams.Contains(21))
            RunSeed("S21", logger, () => controller.InitializeS21Templates(shim));

        // The "missing" set is seeded when streams 4 or 9 are absent, or when stream 2 or 16 lacks
        // its listed follow-on templates.
        bool needsMissingTemplatesSeed = false;
        if (streams.Contains(2))
        {
            if (!store.TemplateExists("S2F49") || !store.TemplateExists("S2F50"))
                needsMissingTemplatesSeed = true;
        }
        if (!streams.Contains(4) || !streams.Contains(9))
            needsMissingTemplatesSeed = true;
        if (streams.Contains(16))
        {
            if (!store.TemplateExists("S16F65") || !store.TemplateExists("S16F66"))
                needsMissingTemplatesSeed = true;
        }
        if (needsMissingTemplatesSeed)
            RunSeed("missing", logger, () => controller.InitializeMissingTemplates(shim));

        if (!store.TemplateExists(GsrTemplateBuilder.ClientConnectTemplateName))
            RunSeed("smoke-init", logger, () => controller.InitializeSmokeInitTemplates(shim));
    }

    /// <summary>
    /// The async seed is blocked on synchronously. A thrown exception is logged under the label
    /// instead of being rethrown, so callers cannot tell which groups failed.
    /// </summary>
    private static void RunSeed(string label, ILogger logger, Func<System.Threading.Tasks.Task> seed)
    {
        try
        {
            seed().GetAwaiter().GetResult();
            logger.LogInformation("✓ {Label} templates initialized", label);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "✗ Failed to initialize {Label} templates", label);
        }
    }

    private static bool TemplateBodyLabelContains(JsonDataStore store, string templateName, string substring)
    {
        var template = store.GetTemplateByName(templateName);
        // This is false when the template or its body is absent, and a null label counts as empty.
        // For example, "atrid" matches a label containing "ATTRID" only if it is a substring, and
        // case is ignored.
        return template?.Value?.Any(b => (b.Label ?? string.Empty).Contains(substring, StringComparison.OrdinalIgnoreCase)) == true;
    }

    private static bool TemplateUsesLegacyAckc5U1(JsonDataStore store)
    {
        var s5f11 = store.GetTemplateByName("S5F11");
        // Only the first body item whose label contains ACKC5 is checked, so a missing template or
        // item yields false.
        var alarmAck = s5f11?.Value?.FirstOrDefault(b =>
            (b.Label ?? string.Empty).Contains("ACKC5", StringComparison.OrdinalIgnoreCase));
        return alarmAck?.DataType == GarnoNex.Secs.Values.SecsValueType.U1;
    }
}
