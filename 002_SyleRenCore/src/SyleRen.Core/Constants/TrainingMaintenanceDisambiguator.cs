/*
 * Splits a piece of text into a training share and a maintenance share that add up to 1. Steps run
 * in a fixed order: blank input gets an even split, then two regex phrase checks can return a
 * fixed answer, then keyword lists and extra cue words build two raw scores. Those scores are
 * finally divided by their total.
 */
using System.Text.RegularExpressions;

namespace SyleRen.Core.Constants;

public static class TrainingMaintenanceDisambiguator
{
    /// <summary>
    /// Each entry is matched as a whole word against the lowercased text and counts once however
    /// often it appears; overlapping entries such as "objective" and "learning objective" can both
    /// score.
    /// </summary>
    public static readonly string[] TrainingOnlyIndicators = new string[]
    {
        "you will learn", "this lesson", "this module", "this course", "by the end",
        "objective", "learning objective", "goal", "after completing", "upon completion",
        "will be able to", "quiz", "exam", "assessment", "score", "grade", "pass", "fail",
        "question", "answer", "multiple choice", "certification", "certified", "qualify", "qualification",
        "level 1", "level 2", "level 3", "competency matrix",
        "new hire", "new employee", "onboarding", "orientation", "first day", "getting started",
        "remember", "note that", "key point", "important", "example", "practice", "exercise", "scenario",
        "let's learn", "did you know", "think about"
    };

    /// <summary>
    /// Entries with capitals, such as "PM" and "O-ring", are lowercased before matching, so they
    /// still hit the lowercased text.
    /// </summary>
    public static readonly string[] MaintenanceOnlyIndicators = new string[]
    {
        "PM", "preventive maintenance", "scheduled maintenance", "weekly PM", "monthly PM", "quarterly PM", "annual PM",
        "replace", "replacement", "swap", "consumable", "O-ring", "seal", "gasket", "filter", "part number",
        "calibrate", "calibration", "cal due", "recalibrate", "adjust", "adjustment", "adjusting", "adjusted", 
        "zero", "zeroing", "span", "offset", "tune", "tuning",
        "work order", "job plan", "task", "scheduled", 
        "rebuild", "overhaul", "leak check", "pump down", "vent", "purge", "clean chamber"
    };

    public static readonly string[] SharedTerms = new string[]
    {
        "procedure", "SOP", "step", "how to", "safety", "LOTO", "interlock", "troubleshoot", "diagnose", "alarm"
    };

    public static (double trainingScore, double maintenanceScore) Disambiguate(string text)
    {
        // Null, empty or whitespace-only text carries no signal, so it gets a neutral split.
        if (string.IsNullOrWhiteSpace(text))
            return (0.5, 0.5);

        string lowerText = text.ToLowerInvariant();

        // Without Singleline, .*? cannot cross a newline, so "how" and "work" must sit on the same
        // line.
        bool hasTheoryPhrase = Regex.IsMatch(lowerText, @"\bhow\s+(do|does)\s+.*?\s+work\b", RegexOptions.IgnoreCase);
        bool hasProcedurePhrase = Regex.IsMatch(lowerText, @"\b(procedure\s+to\s+test|test\s+the|test\s+procedure|what\s+is\s+the\s+procedure\s+to\s+test)\b", RegexOptions.IgnoreCase);

        if (hasTheoryPhrase && !hasProcedurePhrase) return (0.9, 0.1);
        // A procedure phrase overrides a theory phrase: "how does it work, then test the seal"
        // gives (0.1, 0.9).
        if (hasProcedurePhrase) return (0.1, 0.9);

        // A regex is built for every entry on every call; each count is the number of distinct
        // entries matched.
        int trainingMatches = TrainingOnlyIndicators.Count(t => Regex.IsMatch(lowerText, @"\b" + Regex.Escape(t.ToLower()) + @"\b"));
        int maintenanceMatches = MaintenanceOnlyIndicators.Count(m => Regex.IsMatch(lowerText, @"\b" + Regex.Escape(m.ToLower()) + @"\b"));

        // Plain substring checks, so "adjustment" or "zeroing" also count; these words overlap the
        // maintenance list, so one word can add both a match and the +5 bonus.
        bool hasAction = lowerText.Contains("adjust") || lowerText.Contains("calibrate") || 
                         lowerText.Contains("calibration") || lowerText.Contains("zero") || 
                         lowerText.Contains("span") || lowerText.Contains("offset");

        bool hasLearningContext = lowerText.Contains("learn") || lowerText.Contains("understand") || 
                                  lowerText.Contains("why") || lowerText.Contains("concept");
        bool hasExecutionContext = lowerText.Contains("perform") || lowerText.Contains("execute") || 
                                   lowerText.Contains("complete the following") || lowerText.Contains("caution:");

        // Context cues add a flat 2 to either side, and hasAction adds 5 to maintenance.
        double trainingScore = trainingMatches + (hasLearningContext ? 2 : 0);
        double maintenanceScore = maintenanceMatches + (hasExecutionContext ? 2 : 0);

        if (hasAction)
            maintenanceScore += 5;

        // Example: "calibrate the sensor to zero" matches "calibrate" and "zero" (2) plus 5 for
        // hasAction, making maintenance 7 and training 0, so the result is (0, 1).
        double total = trainingScore + maintenanceScore;
        // Reached when nothing matched at all, which also avoids dividing by zero.
        if (total == 0)
            return (0.5, 0.5);

        return (trainingScore / total, maintenanceScore / total);
    }
}
