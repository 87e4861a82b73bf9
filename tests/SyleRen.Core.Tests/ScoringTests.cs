/*
 * Checks the chunk scorers and disambiguators that sort text into agent domains. Every scorer from
 * ScorerFactory scores one sample chunk per domain, and the top scorer must be the one named by
 * the key. The disambiguator must report how it settled a conflict or fell back to General. The
 * training/maintenance splitter must weight theory questions toward training and procedures toward
 * maintenance.
 */
using SyleRen.Core.Constants;
using SyleRen.Core.Interfaces;
using SyleRen.Core.Scoring;

public class ScoringTests
{
    // One chunk per domain, keyed by the ScorerId that should rank it first.
    private static readonly Dictionary<string, string> Chunks = new()
    {
        ["Maintenance"] = "Weekly PM: replace the pump O-ring seal, perform leak check and calibration per the work order.",
        ["Alarm"] = "ALM-2041 Chamber door interlock tripped. Possible cause: door sensor misaligned. Corrective action: reset the alarm after checking the sensor.",
        ["Training"] = "In this lesson you will learn how the load lock works. By the end of this module you will be able to explain the vent sequence. Quiz follows.",
        ["Recipe"] = "Recipe step 3: RF power 500 W, chamber pressure 50 mTorr, CF4 flow 40 sccm, etch time 60 s; adjust the process window with a DOE.",
        ["SecsGem"] = "The host sends S2F41 remote command RCMD START; the equipment replies S2F42 and reports CEID 100 with S6F11 over HSMS.",
        ["IO"] = "Digital input DI 12 vacuum switch and digital output DO 4 solenoid valve; check the I/O signal on the I/O map.",
        ["Hardware"] = "Remove the cover, disconnect connector J12 and J14, and replace the servo motor (part number P/N 0010-12345). Torque the mounting bolts to 12 N·m.",
        ["MaterialTracking"] = "Lot ID LOT12345 wafer tracking: carrier FOUP123 docked at load port LP1, slot 1 to slot 25 occupied, track in to MES.",
        ["ShiftHandoff"] = "Shift handoff notes: night shift summary, tool down for PM, open action items for day shift, handoff acknowledged by incoming operator.",
        ["DataAnalytics"] = "Weekly KPI report: OEE 78.5%, availability 92.1%, MTBF 120 h; the yield trend chart shows Cpk = 1.33 on the SPC control chart.",
        ["Configuration"] = "Configuration settings: set the parameter in the config file, edit system configuration and save the setup; changelog updated per SOP.",
    };

    [Fact]
    public void EachOfTheElevenScorersRanksItsOwnDomainFirst()
    {
        var scorers = ScorerFactory.CreateAllScorers();
        // Eleven distinct TargetAgent values, one per key in Chunks.
        Assert.Equal(11, scorers.Select(s => s.TargetAgent).Distinct().Count());

        foreach (var (scorerId, chunk) in Chunks)
        {
            // MaxBy keeps the first scorer with the highest score, so a tie would go to the
            // earlier scorer in the factory's order. The winner must also report IsMatch on the
            // same text.
            var best = scorers.MaxBy(s => s.ScoreChunk(chunk))!;
            Assert.Equal(scorerId, best.ScorerId);
            Assert.True(best.IsMatch(chunk), scorerId);
        }
        // Whitespace-only text scores 0 for every scorer.
        Assert.All(scorers, s => Assert.Equal(0, s.ScoreChunk("  ")));
        // Text naming an EMO, an emergency stop and a safety door falls into the Safety Alarms
        // category.
        Assert.Equal("Safety Alarms", AlarmChunkScorer.DetectAlarmCategory("EMO pressed: emergency stop, safety door open"));
        // The one-letter SECS-II types count only in SML form, not as the article "A".
        Assert.Equal((0, 3), (SecsGemChunkScorer.ScoreChunk("A cat sat on the mat."), SecsGemChunkScorer.ScoreChunk("<A \"LOT1\">")));
    }

    [Fact]
    public void DisambiguatorResolvesConflictsAndFallsBack()
    {
        var disambiguator = ScorerFactory.CreateDisambiguator();

        // The alarm chunk scores for more than one agent, so HadConflict is true. Alarm still wins
        // clearly enough to be settled as ClearWinner.
        var alarm = disambiguator.Classify(Chunks["Alarm"], "c1", includeBreakdowns: true);
        Assert.Equal(AgentType.Alarm, alarm.WinningAgent);
        Assert.True(alarm.HadConflict);
        Assert.Equal(DisambiguationMethod.ClearWinner, alarm.Method);
        Assert.True(alarm.IsClassified);

        // Text with no domain words falls back to General with method NoMatch.
        var vague = disambiguator.Classify("The weather was fine today.");
        Assert.Equal(AgentType.General, vague.WinningAgent);
        Assert.Equal(DisambiguationMethod.NoMatch, vague.Method);

        // Empty text is left unclassified.
        Assert.False(disambiguator.Classify("").IsClassified);
    }

    [Fact]
    public void TrainingMaintenanceDisambiguatorSeparatesTheoryFromProcedure()
    {
        // A "how does ... work" question weighs 0.9 toward training and a "what is the procedure"
        // question 0.9 toward maintenance. Empty input splits evenly at 0.5 each.
        Assert.Equal((0.9, 0.1), TrainingMaintenanceDisambiguator.Disambiguate("How does the turbo pump work?"));
        Assert.Equal((0.1, 0.9), TrainingMaintenanceDisambiguator.Disambiguate("What is the procedure to test the interlock?"));
        // A PM instruction in neither question form is not held to those fixed weights but must
        // still lean toward maintenance.
        var (training, maintenance) = TrainingMaintenanceDisambiguator.Disambiguate("Perform the monthly PM: calibrate the MFC zero and span.");
        Assert.True(maintenance > training);
        Assert.Equal((0.5, 0.5), TrainingMaintenanceDisambiguator.Disambiguate(""));
    }
}
