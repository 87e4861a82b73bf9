/*
 * Defines a family of serializable exceptions for planning, execution, verification, timeout,
 * recursion, replan, configuration, safety and escalation failures, all deriving from
 * PEVException. Most specialised constructors pass a fixed category string up through the base
 * (message, errorCode) constructor, so a handler can branch on ErrorCode without checking the
 * concrete type, while the constructors taking an inner exception leave ErrorCode null. Each class
 * adds its own fields in GetObjectData after the base call and reads them back under the same
 * nameof keys in its protected serialization constructor, so the writer and the reader of a class
 * must be changed together.
 */
using System.Runtime.Serialization;

namespace SyleRen.Core.Agents.PEV;

/// <summary>
/// Base exception for all PEV-related errors
/// </summary>
[Serializable]
public class PEVException : Exception
{
    /// <summary>
    /// WorkflowId associated with this exception (if available)
    /// </summary>
    public string? WorkflowId { get; set; }

    /// <summary>
    /// StepId associated with this exception (if available)
    /// </summary>
    public string? StepId { get; set; }

    /// <summary>
    /// Error code for categorization
    /// </summary>
    public string? ErrorCode { get; set; }

    /// <summary>
    /// No constructor sets WorkflowId or StepId; callers assign them through the property setters
    /// after construction.
    /// </summary>
    public PEVException() { }

    public PEVException(string message) : base(message) { }

    public PEVException(string message, Exception innerException)
        : base(message, innerException) { }

    /// <summary>
    /// Every category-coded subclass constructor routes through this overload: the message goes to
    /// Exception and the code is kept separately in ErrorCode.
    /// </summary>
    public PEVException(string message, string errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Called during deserialization; each key read here must have been written by GetObjectData
    /// below, or the lookup fails.
    /// </summary>
    protected PEVException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Keys come from nameof, so renaming a property also renames its key, and data written
        // under the old name can no longer be found.
        WorkflowId = info.GetString(nameof(WorkflowId));
        StepId = info.GetString(nameof(StepId));
        ErrorCode = info.GetString(nameof(ErrorCode));
    }

    /// <summary>
    /// The base call comes first so that Exception's own state, such as message and inner
    /// exception, is stored before the PEV-specific fields.
    /// </summary>
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(WorkflowId), WorkflowId);
        info.AddValue(nameof(StepId), StepId);
        info.AddValue(nameof(ErrorCode), ErrorCode);
    }
}

/// <summary>
/// Exception thrown during planning phase failures
/// </summary>
[Serializable]
public class PEVPlanningException : PEVException
{
    /// <summary>
    /// Number of planning attempts before failure
    /// </summary>
    public int PlanningAttempts { get; set; }

    /// <summary>
    /// Sets the PLANNING_FAILED code and leaves PlanningAttempts at 0.
    /// </summary>
    public PEVPlanningException(string message) : base(message, "PLANNING_FAILED") { }

    public PEVPlanningException(string message, int planningAttempts)
        : base(message, "PLANNING_FAILED")
    {
        PlanningAttempts = planningAttempts;
    }

    /// <summary>
    /// Wrapping a cause bypasses the coded base overload, so ErrorCode stays null here; the same
    /// holds for every inner-exception constructor in these classes.
    /// </summary>
    public PEVPlanningException(string message, Exception innerException)
        : base(message, innerException) { }

    protected PEVPlanningException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Reads the count written under the same key in GetObjectData; the base constructor has
        // already restored WorkflowId, StepId and ErrorCode.
        PlanningAttempts = info.GetInt32(nameof(PlanningAttempts));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(PlanningAttempts), PlanningAttempts);
    }
}

/// <summary>
/// Exception thrown during execution phase failures
/// </summary>
[Serializable]
public class PEVExecutionException : PEVException
{
    /// <summary>
    /// Tool name that failed execution
    /// </summary>
    public string? ToolName { get; set; }

    /// <summary>
    /// Number of retry attempts
    /// </summary>
    public int RetryAttempts { get; set; }

    public PEVExecutionException(string message) : base(message, "EXECUTION_FAILED") { }

    /// <summary>
    /// Used when the failing tool and the retry count are known; the single-message overload leaves
    /// ToolName null and RetryAttempts at 0.
    /// </summary>
    public PEVExecutionException(string message, string toolName, int retryAttempts)
        : base(message, "EXECUTION_FAILED")
    {
        ToolName = toolName;
        RetryAttempts = retryAttempts;
    }

    public PEVExecutionException(string message, Exception innerException)
        : base(message, innerException) { }

    protected PEVExecutionException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        ToolName = info.GetString(nameof(ToolName));
        RetryAttempts = info.GetInt32(nameof(RetryAttempts));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(ToolName), ToolName);
        info.AddValue(nameof(RetryAttempts), RetryAttempts);
    }
}

/// <summary>
/// Exception thrown during verification phase failures
/// </summary>
[Serializable]
public class PEVVerificationException : PEVException
{
    /// <summary>
    /// The verification result that failed
    /// </summary>
    public VerificationResult<object>? VerificationResult { get; set; }

    /// <summary>
    /// Number of verification failures
    /// </summary>
    public int VerificationFailures { get; set; }

    public PEVVerificationException(string message) : base(message, "VERIFICATION_FAILED") { }

    /// <summary>
    /// Attaches the failed verification result while VerificationFailures keeps its default of 0;
    /// the count overload below instead leaves VerificationResult null.
    /// </summary>
    public PEVVerificationException(string message, VerificationResult<object> verificationResult)
        : base(message, "VERIFICATION_FAILED")
    {
        VerificationResult = verificationResult;
    }

    public PEVVerificationException(string message, int verificationFailures)
        : base(message, "VERIFICATION_FAILED")
    {
        VerificationFailures = verificationFailures;
    }

    public PEVVerificationException(string message, Exception innerException)
        : base(message, innerException) { }

    protected PEVVerificationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // Restores the failure count written by GetObjectData below.
        VerificationFailures = info.GetInt32(nameof(VerificationFailures));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(VerificationFailures), VerificationFailures);
    }
}

/// <summary>
/// Exception thrown when PEV workflow times out
/// </summary>
[Serializable]
public class PEVTimeoutException : PEVException
{
    /// <summary>
    /// Time elapsed before timeout
    /// </summary>
    public TimeSpan ElapsedTime { get; set; }

    /// <summary>
    /// Timeout limit that was exceeded
    /// </summary>
    public TimeSpan TimeoutLimit { get; set; }

    /// <summary>
    /// Both durations are carried so that a handler can report, for example, 00:05:12 elapsed
    /// against a 00:05:00 limit; the constructor does not compare the two values.
    /// </summary>
    public PEVTimeoutException(string message, TimeSpan elapsedTime, TimeSpan timeoutLimit)
        : base(message, "WORKFLOW_TIMEOUT")
    {
        ElapsedTime = elapsedTime;
        TimeoutLimit = timeoutLimit;
    }

    public PEVTimeoutException(string message, Exception innerException)
        : base(message, innerException) { }

    protected PEVTimeoutException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // SerializationInfo has no typed getter for TimeSpan, so the value is fetched with
        // GetValue and unboxed; the null-forgiving operator only silences the nullable warning on
        // the object result.
        ElapsedTime = (TimeSpan)info.GetValue(nameof(ElapsedTime), typeof(TimeSpan))!;
        TimeoutLimit = (TimeSpan)info.GetValue(nameof(TimeoutLimit), typeof(TimeSpan))!;
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(ElapsedTime), ElapsedTime);
        info.AddValue(nameof(TimeoutLimit), TimeoutLimit);
    }
}

/// <summary>
/// Exception thrown when recursion depth limit is exceeded
/// </summary>
[Serializable]
public class PEVRecursionLimitException : PEVException
{
    /// <summary>
    /// Current recursion depth
    /// </summary>
    public int CurrentDepth { get; set; }

    /// <summary>
    /// Maximum allowed recursion depth
    /// </summary>
    public int MaxDepth { get; set; }

    /// <summary>
    /// The message is built from the two numbers: currentDepth 4 with maxDepth 3 gives "Recursion
    /// depth limit exceeded: 4 &gt; 3". The constructor does not check that currentDepth is
    /// actually larger.
    /// </summary>
    public PEVRecursionLimitException(int currentDepth, int maxDepth)
        : base($"Recursion depth limit exceeded: {currentDepth} > {maxDepth}", "RECURSION_LIMIT")
    {
        CurrentDepth = currentDepth;
        MaxDepth = maxDepth;
    }

    protected PEVRecursionLimitException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        CurrentDepth = info.GetInt32(nameof(CurrentDepth));
        MaxDepth = info.GetInt32(nameof(MaxDepth));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(CurrentDepth), CurrentDepth);
        info.AddValue(nameof(MaxDepth), MaxDepth);
    }
}

/// <summary>
/// Exception thrown when replan limit is exceeded
/// </summary>
[Serializable]
public class PEVReplanLimitException : PEVException
{
    /// <summary>
    /// Number of replanning attempts
    /// </summary>
    public int ReplanAttempts { get; set; }

    /// <summary>
    /// Maximum replans allowed
    /// </summary>
    public int MaxReplans { get; set; }

    /// <summary>
    /// Follows the same pattern as the recursion limit: replanAttempts 3 with maxReplans 2 yields
    /// "Replan limit exceeded: 3 &gt; 2" and the REPLAN_LIMIT code.
    /// </summary>
    public PEVReplanLimitException(int replanAttempts, int maxReplans)
        : base($"Replan limit exceeded: {replanAttempts} > {maxReplans}", "REPLAN_LIMIT")
    {
        ReplanAttempts = replanAttempts;
        MaxReplans = maxReplans;
    }

    protected PEVReplanLimitException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        ReplanAttempts = info.GetInt32(nameof(ReplanAttempts));
        MaxReplans = info.GetInt32(nameof(MaxReplans));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(ReplanAttempts), ReplanAttempts);
        info.AddValue(nameof(MaxReplans), MaxReplans);
    }
}

/// <summary>
/// Exception thrown for configuration validation errors
/// </summary>
[Serializable]
public class PEVConfigurationException : PEVException
{
    /// <summary>
    /// Configuration parameter that is invalid
    /// </summary>
    public string? ParameterName { get; set; }

    public PEVConfigurationException(string message) : base(message, "INVALID_CONFIGURATION") { }

    /// <summary>
    /// parameterName is stored for callers to read; it is not added to the message text.
    /// </summary>
    public PEVConfigurationException(string message, string parameterName)
        : base(message, "INVALID_CONFIGURATION")
    {
        ParameterName = parameterName;
    }

    public PEVConfigurationException(string message, Exception innerException)
        : base(message, innerException) { }

    protected PEVConfigurationException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        ParameterName = info.GetString(nameof(ParameterName));
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(ParameterName), ParameterName);
    }
}

/// <summary>
/// Exception thrown when safety-critical operation fails
/// </summary>
[Serializable]
public class PEVSafetyCriticalException : PEVException
{
    /// <summary>
    /// Risk level that triggered the failure
    /// </summary>
    public SyleRen.Core.Enums.RiskLevel RiskLevel { get; set; }

    /// <summary>
    /// Safety warnings that led to failure
    /// </summary>
    public List<SafetyWarning> SafetyWarnings { get; set; } = new();

    /// <summary>
    /// SafetyWarnings keeps the empty list from its initializer, so handlers can enumerate it
    /// without a null check when this overload is used.
    /// </summary>
    public PEVSafetyCriticalException(string message, SyleRen.Core.Enums.RiskLevel riskLevel)
        : base(message, "SAFETY_CRITICAL_FAILURE")
    {
        RiskLevel = riskLevel;
    }

    public PEVSafetyCriticalException(string message, SyleRen.Core.Enums.RiskLevel riskLevel,
        List<SafetyWarning> safetyWarnings)
        : base(message, "SAFETY_CRITICAL_FAILURE")
    {
        RiskLevel = riskLevel;
        // The caller's list is stored by reference, so later changes to it show through the
        // exception, and passing null replaces the empty default with null.
        SafetyWarnings = safetyWarnings;
    }

    public PEVSafetyCriticalException(string message, Exception innerException)
        : base(message, innerException) { }

    protected PEVSafetyCriticalException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // The enum is read back through GetValue with its type and then cast, matching how
        // AddValue stored it.
        RiskLevel = (SyleRen.Core.Enums.RiskLevel)info.GetValue(nameof(RiskLevel), typeof(SyleRen.Core.Enums.RiskLevel))!;
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(RiskLevel), RiskLevel);
    }
}

/// <summary>
/// Exception thrown when escalation is required but not possible
/// </summary>
[Serializable]
public class PEVEscalationRequiredException : PEVException
{
    /// <summary>
    /// Escalation strategy that needs to be implemented
    /// </summary>
    public EscalationStrategy EscalationStrategy { get; set; }

    /// <summary>
    /// Reason for escalation
    /// </summary>
    public string EscalationReason { get; set; } = string.Empty;

    /// <summary>
    /// The strategy and the reason go into separate properties; the reason is not merged into the
    /// message.
    /// </summary>
    public PEVEscalationRequiredException(string message, EscalationStrategy strategy, string reason)
        : base(message, "ESCALATION_REQUIRED")
    {
        EscalationStrategy = strategy;
        EscalationReason = reason;
    }

    protected PEVEscalationRequiredException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        EscalationStrategy = (EscalationStrategy)info.GetValue(nameof(EscalationStrategy), typeof(EscalationStrategy))!;
        // GetString returns a nullable string, hence the null-forgiving operator; the value is the
        // reason stored by GetObjectData below.
        EscalationReason = info.GetString(nameof(EscalationReason))!;
    }

    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(EscalationStrategy), EscalationStrategy);
        info.AddValue(nameof(EscalationReason), EscalationReason);
    }
}
