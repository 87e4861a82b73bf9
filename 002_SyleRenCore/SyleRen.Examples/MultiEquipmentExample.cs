/*
 * Maps fixed tool IDs to equipment profiles, all loaded once in the constructor, so safety lookups
 * by tool ID need no further loading. Both CVD tools use the "cvd-chamber" profile id, but each is
 * loaded by a separate call.
 */
using System.Collections.Generic;
using SyleRen.Core.Models.Equipment;
using SyleRen.Core.Services;

namespace SyleRen.Examples
{
    public class MultiEquipmentExample
    {
        // Store loaded profiles for different tools
        private readonly Dictionary<string, EquipmentProfile> _toolProfiles;
        private readonly EquipmentProfileLoader _loader;

        public MultiEquipmentExample(EquipmentProfileLoader loader)
        {
            _loader = loader;
            _toolProfiles = new();

            // Load profiles for each tool in the fab
            _toolProfiles["LITHO-001"] = _loader.LoadProfile("lithography-robot");
            _toolProfiles["CVD-001"] = _loader.LoadProfile("cvd-chamber");
            _toolProfiles["CVD-002"] = _loader.LoadProfile("cvd-chamber");
            _toolProfiles["ETCH-001"] = _loader.LoadProfile("etch-chamber");
        }

        public string GetSafetyWarning(string toolId)
        {
            // An unknown tool ID loads the "generic" profile again on every call; nothing caches
            // it.
            if (_toolProfiles.TryGetValue(toolId, out var profile))
            {
                return profile.Safety.MaterialHandlerWarning;
            }
            
            // Fall back to generic
            return _loader.LoadProfile("generic").Safety.MaterialHandlerWarning;
        }
    }
}
