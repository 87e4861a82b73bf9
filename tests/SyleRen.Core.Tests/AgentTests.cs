/*
 * Exercises the agent layer through small in-file implementations: a Planner that returns fixed
 * steps, an Engineer that counts calls and answers through a delegate, a Verifier built from two
 * library verifiers, and a memberless type for correction and prompt optimizing. Engine wires
 * these into PEVEngine. The first test covers a successful two-step cycle, a step rejected on
 * every attempt and an unknown tool. The second maps failure messages to retry strategies. The
 * third drives a BaseApplicationAgent subclass through initialize, start, request, activity
 * history, health and stop.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using SyleRen.Core.Agents;
using SyleRen.Core.Agents.PEV;
using SyleRen.Core.Models;

public class AgentTests
{
    // The caller's planner, engineer and verifier, as PEVEngine expects them handed in.
    private sealed class Planner(params PEVStep[] steps) : IPlanner
    {
        /// <summary>
        /// Ignores the confidence and returns the given steps in order, with a plan text that names
        /// the request's operation.
        /// </summary>
        public Task<PlanningResult> CreatePlanAsync(AgentRequest request, double confidence, CancellationToken ct) =>
            Task.FromResult(PlanningResult.Ok(steps, $"plan for {request.Operation}"));
    }

    private sealed class Engineer(Func<string, StepExecutionResult<object>> run) : IEngineer
    {
        /// <summary>
        /// Counts executions across all steps and attempts; read it after a run to see how many
        /// times a step was tried.
        /// </summary>
        public int Calls;
        public Task<StepExecutionResult<object>> ExecuteStepAsync(string naturalLanguage, ToolInfo tool, AgentContext request, OptimizedPrompt prompt, CancellationToken ct)
        {
            Calls++;
            // The delegate sees only the tool name, so a result can differ per tool but not per
            // step or per attempt.
            return Task.FromResult(run(tool.Name));
        }
    }

    private sealed class Verifier : IVerifier
    {
        /// <summary>
        /// Combines a pass-through check with ExecutionSuccessVerifier; the first test shows that
        /// the combination rejects a null result with NO_DATA_RETURNED.
        /// </summary>
        private readonly CompositeVerifier<object> _verifiers = new(new PassThroughVerifier<object>(), new ExecutionSuccessVerifier<object>());
        /// <summary>
        /// IVerifier supplies only a method name and a confidence, while the library verifiers take
        /// a step and a context, so the name is wrapped in a bare PEVStep and an empty
        /// VerificationContext.
        /// </summary>
        public Task<VerificationResult<object>> VerifyAsync(StepExecutionResult<object> result, string method, double confidence, CancellationToken ct) =>
            _verifiers.VerifyAsync(result, new PEVStep { VerificationMethod = method }, new VerificationContext(), ct);
    }

    /// <summary>
    /// Has no members of its own, so it compiles only if every member of both interfaces has a
    /// default implementation.
    /// </summary>
    private sealed class Unused : ICorrectionAgent, IPromptOptimizer { }

    /// <summary>
    /// Planner and verifier are new on each call, while the engineer is passed in so that its call
    /// count stays visible to the test.
    /// </summary>
    private static PEVEngine Engine(Engineer engineer, params PEVStep[] steps) =>
        new(new Planner(steps), engineer, new Verifier(), new Unused(), new Unused(), NullLogger.Instance);

    /// <summary>
    /// Every request carries user op1, which the third test reads back from the activity record.
    /// </summary>
    private static AgentContext Request(string operation) => new() { UserId = "op1", Request = new AgentRequest { Operation = operation } };

    [Fact]
    public async Task PevCyclePlansExecutesAndVerifiesEachStep()
    {
        // Each step succeeds with the data "<tool> done", so both steps pass verification.
        var engineer = new Engineer(tool => StepExecutionResult<object>.Ok($"{tool} done", tool));
        var response = await Engine(engineer,
            new PEVStep { Number = 1, ToolToUse = "python_executor", VerificationMethod = "output" },
            new PEVStep { Number = 2, ToolToUse = "REPORT_GENERATOR", VerificationMethod = "output" })
            .ExecutePEVCycleAsync(Request("yield report"), new OptimizedPrompt());

        Assert.True(response.Success);
        // The summary counts plan steps and completed steps; the metrics are keyed plan_steps and
        // step_<Number>_verification.
        Assert.Equal("Successfully executed 2 steps; 2 completed", response.Data!.Summary);
        Assert.Equal(2, response.Diagnostics.Metrics["plan_steps"]);
        Assert.True(((VerificationResult<object>)response.Diagnostics.Metrics["step_2_verification"]).IsValid);

        // The step completes but returns nothing: verification rejects it, every attempt.
        var empty = new Engineer(tool => StepExecutionResult<object>.Ok(null!, tool));
        // A single step whose engineer returns null data; with MaxAttempts 2 the engine runs it
        // twice, both runs are rejected, and Calls ends at 2.
        response = await Engine(empty, new PEVStep { Number = 1, ToolToUse = "web_search" })
            .ExecutePEVCycleAsync(Request("search"), new OptimizedPrompt { MaxAttempts = 2 });
        Assert.False(response.Success);
        Assert.Equal(2, empty.Calls);
        var verification = (VerificationResult<object>)response.Diagnostics.Metrics["step_1_verification"];
        Assert.Equal("NO_DATA_RETURNED", verification.Errors.Single().ErrorCode);

        // An unknown tool name comes back as exactly one error with this wording.
        response = await Engine(engineer, new PEVStep { Number = 1, ToolToUse = "laser_cannon" })
            .ExecutePEVCycleAsync(Request("fire"), new OptimizedPrompt());
        Assert.Equal("Tool 'laser_cannon' not found in registry", Assert.Single(response.Errors));
    }

    [Fact]
    public async Task ExecutionSuccessVerifierSuggestsRetryFromTheError()
    {
        var verifier = new ExecutionSuccessVerifier<object>();
        // Local helper that verifies a failed web_search result carrying the given error text and
        // returns only the suggested retry strategy.
        async Task<RetryStrategy> RetryFor(string error) => (await verifier.VerifyAsync(
            StepExecutionResult<object>.Fail(error, "web_search"), new PEVStep(), new VerificationContext())).SuggestedRetry;

        // The error text selects the strategy: a timeout gives an immediate retry, a rate limit
        // gives backoff, an unavailable service gives a fallback tool, and other text such as "bad
        // query" gives a replan.
        Assert.Equal(RetryStrategy.ImmediateRetry, await RetryFor("connection timeout"));
        Assert.Equal(RetryStrategy.ExponentialBackoff, await RetryFor("Rate limit reached"));
        Assert.Equal(RetryStrategy.FallbackTool, await RetryFor("service unavailable"));
        Assert.Equal(RetryStrategy.Replan, await RetryFor("bad query"));
    }

    /// <summary>
    /// Minimal concrete agent that echoes the operation back as its content, so the test can see
    /// what reached OnProcessRequestAsync.
    /// </summary>
    private sealed class EchoAgent(IServiceProvider services) : BaseApplicationAgent(services, NullLogger.Instance)
    {
        public override AgentType Type => AgentType.Alarm;
        public override string Version => "1.0";
        public override Task<AgentCapabilities> GetCapabilitiesAsync(CancellationToken ct = default) => Task.FromResult(new AgentCapabilities());
        protected override Task<AgentResponse> OnProcessRequestAsync(AgentContext request, CancellationToken ct) =>
            Task.FromResult(new AgentResponse { RequestId = request.ContextId, Success = true, Data = new AgentResponseData { Content = request.Request.Operation } });
    }

    [Fact]
    public async Task BaseAgentRunsItsLifecycleAndRecordsActivity()
    {
        // An empty service provider is enough for the base class in this test.
        var agent = new EchoAgent(new ServiceCollection().BuildServiceProvider());
        // Calling StartAsync before InitializeAsync throws InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => agent.StartAsync());

        var init = await agent.InitializeAsync(new AgentConfiguration { AgentId = "alarm-1", AgentName = "Alarm" });
        Assert.True(init.Success);
        await agent.StartAsync();
        Assert.Equal(AgentStatus.Running, agent.Status);

        var response = await agent.ProcessRequestAsync(Request("diagnose"));
        // EchoAgent sets no metadata, so the AgentId from the configuration comes through the base
        // class.
        Assert.Equal(("diagnose", "alarm-1"), (response.Data!.Content, response.Metadata!.AgentId));
        var rejected = await agent.ProcessRequestAsync(Request(""));
        // An empty operation is rejected with one error and, as the single activity entry below
        // shows, is not recorded in the activity history.
        Assert.Equal("Operation is required", Assert.Single(rejected.Errors));

        var activity = Assert.Single(await agent.GetActivityHistoryAsync());
        Assert.Equal(("diagnose", "op1", true), (activity.Operation, activity.UserId, activity.Success));
        Assert.True((await agent.GetHealthAsync()).IsHealthy);
        await agent.StopAsync();
        Assert.Equal(AgentStatus.Stopped, agent.Status);
    }
}
