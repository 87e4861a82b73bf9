using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SyleRen.Core.Models.Equipment;
using SyleRen.Core.Services;

namespace SyleRen.Examples
{
    /// <summary>
    /// Complete example showing how to integrate EquipmentProfileLoader 
    /// into your existing training pipeline
    /// </summary>
    public class EquipmentProfileIntegrationExample
    {
        /// <summary>
        /// Step 1: Register in Program.cs or Startup.cs
        /// </summary>
        public static void RegisterServices(IServiceCollection services)
        {
            // Register EquipmentProfileLoader
            services.AddSingleton<EquipmentProfileLoader>(sp =>
            {
                // Resolving inside the factory delays building the loader until the singleton is
                // first requested; the same instance is then reused for every request.
                var logger = sp.GetRequiredService<ILogger<EquipmentProfileLoader>>();
                // Relative to the build output directory, one level up. Path.Combine does not
                // collapse "..", so "/app/bin/" becomes "/app/bin/../Data/Equipment/Profiles".
                var profilesPath = Path.Combine(
                    AppContext.BaseDirectory,
                    "../Data/Equipment/Profiles");
                return new EquipmentProfileLoader(logger, profilesPath);
            });
        }

        /// <summary>
        /// Step 2: Use in your training service
        /// </summary>
        public class MyTrainingService
        {
            private readonly EquipmentProfile _profile;
            private readonly ILogger<MyTrainingService> _logger;

            /// <summary>
            /// The profile is loaded in the constructor, so any exception from LoadProfile surfaces
            /// when the service is resolved, not on first use.
            /// </summary>
            public MyTrainingService(
                EquipmentProfileLoader profileLoader,
                ILogger<MyTrainingService> logger)
            {
                _logger = logger;

                // Hardcoded profile
                _profile = profileLoader.LoadProfile("lithography-robot");

                _logger.LogInformation(
                    "✅ Loaded equipment profile: {Profile}",
                    _profile.DisplayName);
            }

            /// <summary>
            /// Step 3: Use profile data instead of hardcoded values
            /// </summary>
            public string GetSafetyWarning()
            {
                return _profile.Safety.MaterialHandlerWarning;
            }

            public List<string> GetSafetyKeywords()
            {
                return _profile.Safety.MaterialHandlerKeywords;
            }

            /// <summary>
            /// An unknown topic gets a new empty list rather than null, so callers can iterate
            /// without checks. A known topic returns the profile's own list, not a copy.
            /// </summary>
            public List<string> GetFollowUpTopics(string topic)
            {
                // Profile knows what follow-ups make sense for this equipment
                if (_profile.TopicRelationships.TryGetValue(topic, out var followUps))
                {
                    return followUps;
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// Step 4: Update RAG settings
        /// </summary>
        public class RAGSettingsWithProfile
        {
            private readonly EquipmentProfile _profile;

            public RAGSettingsWithProfile(EquipmentProfileLoader loader)
            {
                // Load profile - RAG settings will use these safety warnings
                string profileId = "lithography-robot"; // or from config
                // A fixed id; ProfileFromConfig shows reading it from configuration instead.
                _profile = loader.LoadProfile(profileId);
            }

            // Use profile data:
            public List<string> MaterialHandlerKeywords => _profile.Safety.MaterialHandlerKeywords;
            public string MaterialHandlerWarning => _profile.Safety.MaterialHandlerWarning;
            public List<string> ImportantTerms => _profile.ImportantTerms;
        }

        /// <summary>
        /// Step 5: Load profile from configuration
        /// </summary>
        public class ProfileFromConfig
        {
            public void LoadFromAppSettings(
                IConfiguration config,
                EquipmentProfileLoader loader)
            {
                // Only a missing key (null) falls back to "generic". Any value that is present is
                // passed to the loader as is.
                string profileId = config["EquipmentProfile:ProfileId"] ?? "generic";
                var profile = loader.LoadProfile(profileId);

                Console.WriteLine($"✅ Loaded profile: {profile.DisplayName}");
                Console.WriteLine($"   Domain: {profile.Domain}");
                Console.WriteLine($"   Material Handler: {profile.Safety.MaterialHandlerTerm}");
            }
        }
    }
}
