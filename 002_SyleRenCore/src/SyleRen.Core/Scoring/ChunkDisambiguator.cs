/*
 * Picks which agent should handle a text chunk by running every configured scorer over it and
 * resolving the results. Classify scores the chunk with each scorer and sorts the results by
 * score. It keeps the ones at or above their scorer's threshold and hands off to one of three
 * handlers based on how many matched. The multi-match handler walks a fixed cascade of
 * tie-breakers, each ending in AssignWinner, and all handlers fill the same result object in place
 * before entities and categories are merged into it. The scorer list and options are only read
 * after construction; ClassifyBatch runs Classify over many chunks in parallel, and the two stats
 * methods summarise finished results.
 */
using System.Diagnostics;
using SyleRen.Core.Interfaces;

namespace SyleRen.Core.Scoring;

/// <summary>
/// Main orchestrator for chunk disambiguation.
/// Routes chunks to appropriate agents based on multi-scorer evaluation.
/// </summary>
public class ChunkDisambiguator
{
    /// <summary>
    /// Materialised once in the constructor so every Classify call iterates the same scorers in the
    /// same order; that order also decides ties after sorting.
    /// </summary>
    private readonly List<IChunkScorer> _scorers;
    private readonly DisambiguationOptions _options;
    
    /// <summary>
    /// Domain order used as the final tie-breaker (earlier wins).
    /// </summary>
    private static readonly AgentType[] DomainPriority =
    {
        AgentType.Alarm,
        AgentType.Maintenance,
        AgentType.Recipe,
        AgentType.SecsGem,
        AgentType.IO,
        AgentType.MaterialTracking,
        AgentType.Training,
        AgentType.ShiftHandoff,
        AgentType.DataAnalytics,
        AgentType.Configuration,
        AgentType.Hardware,
        AgentType.General
    };
    
    /// <summary>
    /// Agent pairs whose content commonly overlaps.
    /// </summary>
    private static readonly HashSet<(AgentType, AgentType)> CommonOverlaps = new()
    {
        (AgentType.Alarm, AgentType.Maintenance),
        (AgentType.Maintenance, AgentType.Training),
        (AgentType.Recipe, AgentType.Training),
        (AgentType.IO, AgentType.Alarm),
        (AgentType.SecsGem, AgentType.IO),
        (AgentType.DataAnalytics, AgentType.Maintenance),
        (AgentType.Configuration, AgentType.IO),
        (AgentType.MaterialTracking, AgentType.SecsGem)
    };
    
    /// <summary>
    /// Copies the scorers into a list before checking the count, so a lazy sequence is enumerated
    /// exactly once; a null options falls back to defaults (ClearWinMargin 5, MultiAgentScoreRange
    /// 3, MultiAgentThreshold 8, MinimumScoreForClassification 3).
    /// </summary>
    public ChunkDisambiguator(
        IEnumerable<IChunkScorer> scorers,
        DisambiguationOptions? options = null)
    {
        _scorers = scorers.ToList();
        _options = options ?? new DisambiguationOptions();
        
        // An empty list would leave Classify nothing to score, so construction fails instead;
        // ScorerFactory.CreateScorers with no matching agent types produces exactly such a list.
        if (_scorers.Count == 0)
            throw new ArgumentException("At least one scorer must be provided", nameof(scorers));
    }
    
    /// <summary>
    /// Classifies a chunk and determines which agent(s) should handle it.
    /// </summary>
    public ChunkClassificationResult Classify(
        string chunkText,
        string? chunkId = null,
        bool includeBreakdowns = false)
    {
        // Started before the blank-text check so even the early return reports an elapsed time.
        var stopwatch = Stopwatch.StartNew();
        
        var result = new ChunkClassificationResult
        {
            ChunkText = chunkText,
            ChunkId = chunkId
        };
        
        // Null or blank text skips all scorers: AllScores and MatchingScorers stay as the result
        // object initialises them, and only Method and timing are set.
        if (string.IsNullOrWhiteSpace(chunkText))
        {
            result.Method = DisambiguationMethod.NoMatch;
            result.ProcessingTimeMs = stopwatch.Elapsed.TotalMilliseconds;
            return result;
        }
        
        // Score with all scorers
        var allScores = ScoreWithAllScorers(chunkText, includeBreakdowns);
        // OrderByDescending is stable, so equal scores keep scorer order; with ScorerFactory's
        // list a Maintenance 8 stays ahead of an Alarm 8, and the handlers treat index 0 as the
        // leader. MatchingScorers inherits this order.
        result.AllScores = allScores.OrderByDescending(s => s.Score).ToList();
        
        // Filter to only matching scorers
        result.MatchingScorers = result.AllScores
            .Where(s => s.IsMatch)
            .ToList();
        
        // Determine winner(s)
        if (result.MatchingScorers.Count == 0)
        {
            HandleNoMatch(result);
        }
        else if (result.MatchingScorers.Count == 1)
        {
            HandleSingleMatch(result);
        }
        else
        {
            HandleMultipleMatches(result);
        }
        
        // Aggregate entities across all matching scorers
        AggregateEntities(result);
        
        // Aggregate categories
        AggregateCategories(result);
        
        result.ProcessingTimeMs = stopwatch.Elapsed.TotalMilliseconds;
        
        return result;
    }
    
    /// <summary>
    /// Classifies multiple chunks in parallel.
    /// </summary>
    public List<ChunkClassificationResult> ClassifyBatch(
        IEnumerable<string> chunks,
        bool includeBreakdowns = false)
    {
        // AsOrdered keeps output in input order despite parallel execution, and the Select index
        // is the chunk's position in the input, so ids run chunk_0, chunk_1 and so on, matching
        // list positions.
        return chunks.AsParallel().AsOrdered()
            .Select((chunk, index) => Classify(chunk, $"chunk_{index}", includeBreakdowns))
            .ToList();
    }
    
    private List<ScorerResult> ScoreWithAllScorers(string chunkText, bool includeBreakdowns)
    {
        var results = new List<ScorerResult>();
        
        foreach (var scorer in _scorers)
        {
            // Each scorer is called separately for score, primary category, all categories and
            // entities; the breakdown is computed only when requested, and without it Step 3 of
            // HandleMultipleMatches is skipped.
            var score = scorer.ScoreChunk(chunkText);
            var breakdown = includeBreakdowns ? scorer.GetScoreBreakdown(chunkText) : null;
            var threshold = scorer.DefaultThreshold;
            
            // Matching compares against the scorer's DefaultThreshold directly rather than calling
            // its IsMatch method.
            results.Add(new ScorerResult
            {
                ScorerId = scorer.ScorerId,
                Agent = scorer.TargetAgent,
                Score = score,
                Confidence = CalculateConfidence(score, threshold),
                IsMatch = score >= threshold,
                PrimaryCategory = scorer.DetectPrimaryCategory(chunkText),
                AllCategories = scorer.DetectAllCategories(chunkText),
                Entities = scorer.ExtractEntities(chunkText),
                Breakdown = breakdown
            });
        }
        
        return results;
    }
    
    /// <summary>
    /// Maps a raw score onto 0 to 1 with a step at the threshold: at or above it confidence starts
    /// at 0.65, below it the value stays under 0.5.
    /// </summary>
    private static double CalculateConfidence(int score, int threshold)
    {
        // Zero or negative scores return 0 straight away; below the threshold the value is linear,
        // e.g. score 3 against threshold 6 gives 3 / 6 * 0.5 = 0.25.
        if (score <= 0) return 0;
        if (score >= threshold)
        {
            // Above threshold: 0.65 to 1.0 based on how far above
            var baseConf = 0.65;
            var aboveThreshold = score - threshold;
            var maxPossible = threshold * 2.5; // Assume max score is ~2.5x threshold
            // With threshold 6, score 6 gives 0.65 and score 10 gives a bonus of 4 / 15 = 0.267,
            // so 0.917; the bonus reaches its 0.35 cap once the excess is 5.25, so score 12 yields
            // 1.0. The division is floating point because maxPossible is a double.
            var bonus = Math.Min(0.35, aboveThreshold / maxPossible);
            return Math.Min(1.0, baseConf + bonus);
        }
        // Below threshold: 0 to 0.5
        return (double)score / threshold * 0.5;
    }
    
    /// <summary>
    /// Called when no scorer reached its threshold. Method stays NoMatch either way; what differs
    /// is whether a best-guess scorer is recorded.
    /// </summary>
    private void HandleNoMatch(ChunkClassificationResult result)
    {
        result.Method = DisambiguationMethod.NoMatch;
        
        // Check if any scorer had reasonable score
        var best = result.AllScores.FirstOrDefault();
        // AllScores is sorted, so the first entry is the top scorer; with defaults a score of 3 to
        // 5 against a threshold of 6 is kept as a low-confidence guess (score 4 gives confidence
        // 0.33), while anything under 3 goes to General with no scorer id.
        if (best != null && best.Score >= _options.MinimumScoreForClassification)
        {
            // Classify to best scorer but mark as low confidence
            result.WinningScorerId = best.ScorerId;
            result.WinningAgent = best.Agent;
            result.WinningScore = best.Score;
            result.Confidence = best.Confidence;
            result.PrimaryCategory = best.PrimaryCategory;
            result.HadConflict = false;
        }
        else
        {
            // Route to General
            result.WinningAgent = AgentType.General;
            result.Confidence = 0;
        }
    }
    
    private void HandleSingleMatch(ChunkClassificationResult result)
    {
        var winner = result.MatchingScorers[0];
        
        result.Method = DisambiguationMethod.SingleMatch;
        result.WinningScorerId = winner.ScorerId;
        result.WinningAgent = winner.Agent;
        result.WinningScore = winner.Score;
        result.Confidence = winner.Confidence;
        result.PrimaryCategory = winner.PrimaryCategory;
        result.HadConflict = false;
        
        // Calculate margin over second best (even if not matching)
        var second = result.AllScores.Count > 1 ? result.AllScores[1] : null;
        // The runner-up is AllScores[1] whether or not it matched, so a lone match of 9 over a
        // non-matching 5 reports margin 4; with a single scorer the margin is the winner's whole
        // score.
        result.WinningMargin = second != null ? winner.Score - second.Score : winner.Score;
    }
    
    /// <summary>
    /// Runs only with two or more matches and resolves them by a cascade in which each step returns
    /// once it decides: clear margin, multi-agent overlap, high-confidence term counts, entity
    /// counts, domain priority, then plain score. Only the top two matches are compared, and
    /// HadConflict and WinningMargin are set first so every outcome reports them.
    /// </summary>
    private void HandleMultipleMatches(ChunkClassificationResult result)
    {
        var matches = result.MatchingScorers;
        var winner = matches[0];
        var runnerUp = matches[1];
        
        result.HadConflict = true;
        // Matches are sorted descending, so the margin is never negative; e.g. 15 vs 9 gives 6,
        // which beats the default ClearWinMargin of 5.
        result.WinningMargin = winner.Score - runnerUp.Score;
        
        // === Step 1: Check for clear winner ===
        if (result.WinningMargin > _options.ClearWinMargin)
        {
            AssignWinner(result, winner, DisambiguationMethod.ClearWinner);
            return;
        }
        
        // === Step 2: Check for multi-agent assignment ===
        if (_options.AllowMultiAgentAssignment && 
            ShouldBeMultiAgent(winner, runnerUp))
        {
            // With defaults, Alarm 12 and Maintenance 10 are a listed overlap pair whose margin 2
            // is neither above 5 nor outside range 3, so Alarm wins and Maintenance joins
            // SecondaryAgents.
            AssignWinner(result, winner, DisambiguationMethod.MultiAgentAssignment);
            result.IsMultiAgent = true;
            // Secondary agents are every other match scoring at least MultiAgentThreshold, not
            // just the runner-up, and the runner-up itself is left out if it scores under 8.
            result.SecondaryAgents = matches.Skip(1)
                .Where(m => m.Score >= _options.MultiAgentThreshold)
                .Select(m => m.Agent)
                .ToList();
            return;
        }
        
        // === Step 3: Count high-confidence matches ===
        if (winner.Breakdown != null && runnerUp.Breakdown != null)
        {
            // Breakdowns exist only when Classify was called with includeBreakdowns; a side needs
            // more than two extra high-confidence terms, so 5 against 2 decides but 4 against 2
            // does not, and here the lower-scoring runner-up can win.
            var winnerHighConf = winner.Breakdown.HighConfidenceMatches.Count;
            var runnerHighConf = runnerUp.Breakdown.HighConfidenceMatches.Count;
            
            if (winnerHighConf > runnerHighConf + 2)
            {
                AssignWinner(result, winner, DisambiguationMethod.HighConfidenceCount);
                return;
            }
            else if (runnerHighConf > winnerHighConf + 2)
            {
                AssignWinner(result, runnerUp, DisambiguationMethod.HighConfidenceCount);
                return;
            }
        }
        
        // === Step 4: Check entity extraction (domain-specific entities) ===
        var winnerEntityCount = winner.Entities.Values.Sum(v => v.Count);
        var runnerEntityCount = runnerUp.Entities.Values.Sum(v => v.Count);
        
        // Counts every extracted value across entity types, with the same more-than-two rule; the
        // adapters in ScorerFactory return empty entity maps, so for them both counts are 0 and
        // this step does not decide.
        if (winnerEntityCount > runnerEntityCount + 2)
        {
            AssignWinner(result, winner, DisambiguationMethod.EntityExtraction);
            return;
        }
        else if (runnerEntityCount > winnerEntityCount + 2)
        {
            AssignWinner(result, runnerUp, DisambiguationMethod.EntityExtraction);
            return;
        }
        
        // === Step 5: Domain priority fallback ===
        var winnerPriority = Array.IndexOf(DomainPriority, winner.Agent);
        // Lower index in DomainPriority wins, so Alarm beats Maintenance even when Maintenance
        // scored higher but within the clear-win margin.
        var runnerPriority = Array.IndexOf(DomainPriority, runnerUp.Agent);
        
        if (winnerPriority < runnerPriority)
        {
            AssignWinner(result, winner, DisambiguationMethod.DomainPriority);
        }
        else if (runnerPriority < winnerPriority)
        {
            AssignWinner(result, runnerUp, DisambiguationMethod.DomainPriority);
        }
        else
        {
            // Final fallback: just use higher score (already have winner)
            AssignWinner(result, winner, DisambiguationMethod.HighestScore);
        }
    }
    
    /// <summary>
    /// Copies the chosen scorer's fields into the result but leaves HadConflict, WinningMargin and
    /// the multi-agent fields to the caller, so WinningMargin still describes the top two scores
    /// when the runner-up is assigned.
    /// </summary>
    private void AssignWinner(
        ChunkClassificationResult result, 
        ScorerResult winner, 
        DisambiguationMethod method)
    {
        result.Method = method;
        result.WinningScorerId = winner.ScorerId;
        result.WinningAgent = winner.Agent;
        result.WinningScore = winner.Score;
        result.Confidence = winner.Confidence;
        result.PrimaryCategory = winner.PrimaryCategory;
    }
    
    /// <summary>
    /// The order of the pair does not matter since both orientations are looked up in
    /// CommonOverlaps.
    /// </summary>
    private bool ShouldBeMultiAgent(ScorerResult first, ScorerResult second)
    {
        // Check if these agents commonly overlap
        var pair1 = (first.Agent, second.Agent);
        var pair2 = (second.Agent, first.Agent);
        
        if (!CommonOverlaps.Contains(pair1) && !CommonOverlaps.Contains(pair2))
            return false;
        
        // Both must have reasonable confidence
        if (first.Confidence < 0.6 || second.Confidence < 0.6)
            return false;
        
        // Scores must be close
        var scoreRange = Math.Abs(first.Score - second.Score);
        // Inclusive bound: with the default range 3, scores 11 and 8 qualify but 11 and 7 do not.
        return scoreRange <= _options.MultiAgentScoreRange;
    }
    
    /// <summary>
    /// Gathers entities from every scorer, matching or not, under keys made of ScorerId, an
    /// underscore and the entity type, so scorer "Alarm" with entity type T lands under "Alarm_T"
    /// and identical types from different scorers stay apart.
    /// </summary>
    private void AggregateEntities(ChunkClassificationResult result)
    {
        foreach (var score in result.AllScores)
        {
            foreach (var (entityType, values) in score.Entities)
            {
                var key = $"{score.ScorerId}_{entityType}";
                if (!result.ExtractedEntities.ContainsKey(key))
                    result.ExtractedEntities[key] = new List<string>();
                
                result.ExtractedEntities[key].AddRange(values);
            }
        }
    }
    
    /// <summary>
    /// Unlike entities, categories come only from matching scorers, keyed by ScorerId and holding
    /// category names without their counts.
    /// </summary>
    private void AggregateCategories(ChunkClassificationResult result)
    {
        foreach (var score in result.AllScores.Where(s => s.IsMatch))
        {
            if (!result.AllCategories.ContainsKey(score.ScorerId))
                result.AllCategories[score.ScorerId] = new List<string>();
            
            result.AllCategories[score.ScorerId].AddRange(score.AllCategories.Keys);
        }
    }
    
    /// <summary>
    /// Gets statistics about disambiguation across a batch of results.
    /// </summary>
    public Dictionary<string, int> GetScorerStats(IEnumerable<ChunkClassificationResult> results)
    {
        // Results without a WinningScorerId are skipped, including General fallbacks and blank
        // chunks since those paths never set it; the dictionary maps scorer id to win count.
        return results
            .Where(r => r.WinningScorerId != null)
            .GroupBy(r => r.WinningScorerId!)
            .ToDictionary(g => g.Key, g => g.Count());
    }
    
    /// <summary>
    /// Gets conflict statistics across a batch of results.
    /// </summary>
    public ConflictStatistics GetConflictStats(IEnumerable<ChunkClassificationResult> results)
    {
        // Materialised once because the initializer below enumerates the results several times.
        var resultsList = results.ToList();
        
        // NoMatchCount counts by Method, so it includes best-guess results from HandleNoMatch as
        // well as General fallbacks and blank chunks.
        return new ConflictStatistics
        {
            TotalClassified = resultsList.Count,
            ConflictCount = resultsList.Count(r => r.HadConflict),
            MultiAgentCount = resultsList.Count(r => r.IsMultiAgent),
            ClearWinCount = resultsList.Count(r => r.IsClearWin),
            NoMatchCount = resultsList.Count(r => r.Method == DisambiguationMethod.NoMatch),
            MethodBreakdown = resultsList
                .GroupBy(r => r.Method)
                .ToDictionary(g => g.Key, g => g.Count())
        };
    }
}

/// <summary>
/// Configuration options for disambiguation behavior.
/// </summary>
public class DisambiguationOptions
{
    /// <summary>
    /// Margin for declaring a clear winner (default: 5).
    /// </summary>
    public int ClearWinMargin { get; set; } = 5;
    
    /// <summary>
    /// Whether to allow multi-agent assignment for overlapping chunks.
    /// </summary>
    public bool AllowMultiAgentAssignment { get; set; } = true;
    
    /// <summary>
    /// Maximum score difference for multi-agent assignment.
    /// </summary>
    public int MultiAgentScoreRange { get; set; } = 3;
    
    /// <summary>
    /// Minimum score for a scorer to be considered for multi-agent.
    /// </summary>
    public int MultiAgentThreshold { get; set; } = 8;
    
    /// <summary>
    /// Minimum score to consider a chunk classifiable (vs General fallback).
    /// </summary>
    public int MinimumScoreForClassification { get; set; } = 3;
    
    /// <summary>
    /// Whether to include detailed breakdowns by default.
    /// </summary>
    public bool IncludeBreakdownsByDefault { get; set; } = false;
}

/// <summary>
/// Statistics about conflict resolution across multiple classifications.
/// </summary>
public class ConflictStatistics
{
    public int TotalClassified { get; set; }
    public int ConflictCount { get; set; }
    public int MultiAgentCount { get; set; }
    public int ClearWinCount { get; set; }
    public int NoMatchCount { get; set; }
    public Dictionary<DisambiguationMethod, int> MethodBreakdown { get; set; } = new();
    
    /// <summary>
    /// Returns 0 for an empty batch instead of dividing by zero; 3 conflicts in 12 results gives
    /// 0.25.
    /// </summary>
    public double ConflictRate => TotalClassified > 0 
        ? (double)ConflictCount / TotalClassified 
        : 0;
    
    public override string ToString()
    {
        // The raw string strips the indentation shared with its closing quotes, and the rate
        // prints as a percentage with one decimal; method lines are joined with bare newlines,
        // each prefixed by two spaces.
        return $"""
            Conflict Statistics:
            ─────────────────────────────
            Total Classified: {TotalClassified}
            Conflicts: {ConflictCount} ({ConflictRate:P1})
            Multi-Agent: {MultiAgentCount}
            Clear Wins: {ClearWinCount}
            No Match: {NoMatchCount}
            
            Method Breakdown:
            {string.Join("\n", MethodBreakdown.Select(m => $"  {m.Key}: {m.Value}"))}
            """;
    }
}
