using System.Collections.Generic;
using SyleRen.Core.Models.Equipment;
using SyleRen.Core.Services;

namespace SyleRen.Examples
{
    /// <summary>
    /// Shows the exact changes needed to generalize from lithography to any equipment
    /// </summary>
    public class BeforeAfterComparison
    {
        // ==================== BEFORE ====================
        public class OldRAGSettings
        {
            // Hardcoded for lithography robot
            public string RobotSafetyWarning = 
                "⚠️ SAFETY: Keep your hands away from the robot while it's moving.";
            
            /// <summary>
            /// Public mutable fields with fixed values; nothing here ties them to a particular
            /// tool, which is what the profile-based version replaces.
            /// </summary>
            public List<string> RobotKeywords = new()
            {
                "robot", "wafer handler", "end effector", "Brooks", "Kawasaki",
                "TOOL1234"  // Equipment-specific code
            };

            public List<string> ImportantTerms = new()
            {
                "robot", "wafer", "FOUP", "prealigner", "teach point"
            };
        }

        // ==================== AFTER ====================
        public class NewRAGSettings
        {
            // Load from profile
            private readonly EquipmentProfile _profile;

            /// <summary>
            /// The profile is loaded once here and every property below reads from that one
            /// instance, so switching equipment means constructing a new settings object.
            /// </summary>
            public NewRAGSettings(EquipmentProfileLoader loader, string profileId = "lithography-robot")
            {
                _profile = loader.LoadProfile(profileId);
            }

            // Generic properties that work for ANY equipment
            public string MaterialHandlerWarning => _profile.Safety.MaterialHandlerWarning;
            
            /// <summary>
            /// The getter hands out the profile's own list without copying it, so a caller that
            /// edits it changes what later reads of this property return.
            /// </summary>
            public List<string> MaterialHandlerKeywords => _profile.Safety.MaterialHandlerKeywords;
            
            public List<string> ImportantTerms => _profile.ImportantTerms;
        }
    }
}
