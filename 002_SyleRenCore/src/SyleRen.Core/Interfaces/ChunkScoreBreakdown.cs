using SyleRen.Core.Enums;

namespace SyleRen.Core.Interfaces
{
    /// <summary>
    /// Represents the detailed score breakdown for a chunk when scored by a specific agent.
    /// Used during retrieval to track HOW a chunk received its score.
    /// </summary>
    public class ChunkScoreBreakdown
    {
        /// <summary>
        /// The agent that scored this chunk (the target agent).
        /// </summary>
        public AgentType TargetAgent { get; set; }

        /// <summary>
        /// The ID of the scorer that provided this breakdown.
        /// </summary>
        public string ScorerId { get; set; } = string.Empty;

        /// <summary>
        /// Score from high-confidence keyword/entity matches (BFS, FFU, EFEM, etc.).
        /// </summary>
        public int HighConfidenceScore { get; set; }

        /// <summary>
        /// Score from medium-confidence keyword/entity matches.
        /// </summary>
        public int MediumConfidenceScore { get; set; }

        /// <summary>
        /// Score from low-confidence generic keyword matches (error, pressure, etc.).
        /// </summary>
        public int LowConfidenceScore { get; set; }

        /// <summary>
        /// Negative score from negative keyword matches.
        /// </summary>
        public int NegativeScore { get; set; }

        /// <summary>
        /// Bonus points from structural patterns (tables, troubleshooting, etc.).
        /// </summary>
        public int StructuralBonus { get; set; }

        /// <summary>
        /// The total calculated score.
        /// </summary>
        public int TotalScore { get; set; }

        /// <summary>
        /// Primary category that was matched (e.g., "bfs", "ffu", "efem").
        /// </summary>
        public string? PrimaryCategory { get; set; }

        /// <summary>
        /// All high-confidence matches that contributed to HighConfidenceScore.
        /// </summary>
        public List<string> HighConfidenceMatches { get; set; } = new();

        /// <summary>
        /// All medium-confidence matches that contributed to MediumConfidenceScore.
        /// </summary>
        public List<string> MediumConfidenceMatches { get; set; } = new();

        /// <summary>
        /// All low-confidence matches that contributed to LowConfidenceScore.
        /// </summary>
        public List<string> LowConfidenceMatches { get; set; } = new();

        /// <summary>
        /// All negative matches that contributed to NegativeScore.
        /// </summary>
        public List<string> NegativeMatches { get; set; } = new();

        /// <summary>
        /// All categories that matched (for debugging).
        /// </summary>
        public Dictionary<string, int> AllCategories { get; set; } = new();

        /// <summary>
        /// All entities that were found in the chunk.
        /// Key: Entity type (e.g., "vendor", "equipmentType")
        /// Value: List of entity values found
        /// </summary>
        public Dictionary<string, List<string>> Entities { get; set; } = new();

        /// <summary>
        /// Confidence level (0.0 to 1.0) based on score relative to total possible.
        /// </summary>
        public double Confidence => CalculateConfidence();

        /// <summary>
        /// Calculates if this breakdown represents a match for the target agent.
        /// </summary>
        public bool IsMatch(int threshold = 6)
        {
            // The threshold is inclusive. With the default of 6, a TotalScore of 6 matches and a
            // TotalScore of 5 does not.
            return TotalScore >= threshold;
        }

        /// <summary>
        /// Confidence scales linearly against a nominal maximum of 20 and is clamped to 0.0–1.0. It
        /// is recomputed on every read of Confidence and is never stored.
        /// </summary>
        private double CalculateConfidence()
        {
            // Simple confidence calculation: total score / (approximate max possible score)
            const int typicalMaxScore = 20;
            // NegativeScore can pull TotalScore to zero or below, so any non-positive total maps
            // to 0.0.
            if (TotalScore <= 0) return 0.0;
            if (TotalScore >= typicalMaxScore) return 1.0;
            // For example, a TotalScore of 13 gives 13 / 20.0 = 0.65, and a total of 25 has
            // already returned 1.0 above.
            return Math.Min(1.0, TotalScore / (double)typicalMaxScore);
        }
    }
}
