using System;
using System.Linq;

namespace SyleRen.Core.Constants;

/// <summary>
/// Training and learning domain keywords used for intent classification.
/// Identifies queries related to learning, skills development, and educational content.
/// </summary>
public static class TrainingIntentKeywords
{
    // ==================== CORE TRAINING KEYWORDS ====================

    /// <summary>Core training and learning vocabulary</summary>
    public static readonly string[] CoreTraining = {
        "train", "training", "trained", "trainer", "trainee",
        "learn", "learning", "teach", "teaching", "educate",
        "CBT", "OJT", "e-learning", "hands-on", "classroom"
    };

    // ==================== CERTIFICATION KEYWORDS ====================

    /// <summary>Competency and authorization levels, equipment authorization</summary>
    public static readonly string[] Certification = {
        "certify", "certified", "certification", "certificate",
        "qualify", "qualified", "qualification", "recertify",
        "authorized", "authorization", "competent", "competency",
        "level 1", "level 2", "level 3", "SME", "expert"
    };

    // ==================== ONBOARDING KEYWORDS ====================

    /// <summary>New hire training and orientation programs</summary>
    public static readonly string[] Onboarding = {
        "onboard", "onboarding", "new hire", "new employee",
        "orientation", "familiarization", "introduction",
        "getting started", "basics", "fundamentals", "overview"
    };

    // ==================== ASSESSMENT KEYWORDS ====================

    /// <summary>Testing and evaluation methods</summary>
    public static readonly string[] Assessment = {
        "test", "quiz", "exam", "assessment", "evaluate", "evaluation",
        "score", "grade", "pass", "fail", "passing score",
        "competency check", "skill check", "sign-off", "practical exam"
    };

    // ==================== SKILLS KEYWORDS ====================

    /// <summary>Technical proficiency and skill development</summary>
    public static readonly string[] SkillsDevelopment = {
        "skill", "skills", "ability", "knowledge", "expertise",
        "skill matrix", "competency matrix", "skills gap", "learning path",
        "career path", "progression", "develop"
    };

    // ==================== EQUIPMENT OPERATION TRAINING ====================

    /// <summary>How-to and operational procedures - guides users on performing tasks</summary>
    public static readonly string[] EquipmentOperation = {
        "how to operate", "how to run", "how to use", "HMI", "interface",
        "navigate", "navigation", "load wafer", "start recipe", "operate", "operator"
    };

    // ==================== SAFETY TRAINING ====================

    /// <summary>Safety education and protocols</summary>
    public static readonly string[] SafetyTraining = {
        "safety training", "safety course", "chemical safety", "cleanroom",
        "gowning", "ESD", "emergency", "evacuation", "hazard",
        "PPE", "MSDS", "spill response"
    };

    // ==================== TROUBLESHOOTING TRAINING ====================

    /// <summary>Diagnostic education and fault resolution teaching</summary>
    public static readonly string[] TroubleshootingSkills = {
        "how to troubleshoot", "how to diagnose", "problem solve",
        "when to escalate", "who to call", "decision tree"
    };

    // ==================== MENTORSHIP KEYWORDS ====================

    /// <summary>Peer learning and mentorship programs</summary>
    public static readonly string[] Mentorship = {
        "mentor", "mentoring", "coach", "coaching", "buddy",
        "shadow", "shadowing", "observe", "supervised"
    };

    // ==================== REFRESHER KEYWORDS ====================

    /// <summary>Ongoing training and recurrent education</summary>
    public static readonly string[] Refresher = {
        "refresher", "retrain", "retraining", "annual training",
        "recertification", "renewal", "expired", "expiring"
    };

    // ==================== TRAINING DOCUMENTS ====================

    /// <summary>Documentation and job-aid keywords for finding training materials</summary>
    public static readonly string[] Documentation = {
        "training manual", "training guide", "workbook", "module",
        "course", "curriculum", "training record", "transcript",
        "job aid", "quick reference", "cheat sheet"
    };

    // ==================== INSTRUCTIONAL LANGUAGE ====================

    /// <summary>Learning intent vocabulary that signals training-focused queries</summary>
    public static readonly string[] InstructionalLanguage = {
        "you will learn", "this lesson", "objective", "goal", "by the end",
        "will be able to", "demonstrate", "example", "practice", "exercise",
        "scenario", "teach me", "learn about", "learn more", "walk me through",
        "show me", "show how", "explain", "overview", "introduction",
        "step by step", "how do i", "how to", "guide me", "help me understand"
    };

    // ==================== COMPLIANCE KEYWORDS ====================

    /// <summary>Regulatory and compliance training requirements</summary>
    public static readonly string[] Compliance = {
        "required training", "mandatory", "compliance training",
        "regulatory", "documented training", "audit"
    };

    /// <summary>
    /// Master set of all training keywords combined.
    /// Useful for quick classification checks.
    /// </summary>
    public static readonly string[] AllKeywords = GetAllKeywords();

    /// <summary>
    /// Returns all training keywords combined into a single unique array.
    /// </summary>
    private static string[] GetAllKeywords()
    {
        // Static field initializers run in textual order, so AllKeywords has to stay declared
        // after every group it combines. Declared earlier, it would meet null arrays and Concat
        // would throw ArgumentNullException during type initialization. The result is a one-time
        // copy: later changes to the public group arrays are not reflected in it. Distinct
        // compares ignoring case and keeps the first occurrence, so entries shared between groups
        // appear once in the combined array. "overview" and "introduction" are in both Onboarding
        // and InstructionalLanguage and keep their Onboarding position.
        return CoreTraining
            .Concat(Certification)
            .Concat(Onboarding)
            .Concat(Assessment)
            .Concat(SkillsDevelopment)
            .Concat(EquipmentOperation)
            .Concat(SafetyTraining)
            .Concat(TroubleshootingSkills)
            .Concat(Mentorship)
            .Concat(Refresher)
            .Concat(Documentation)
            .Concat(InstructionalLanguage)
            .Concat(Compliance)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }
}
