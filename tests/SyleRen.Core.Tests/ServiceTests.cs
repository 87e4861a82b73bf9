/*
 * Checks three shared service helpers: the ServiceResponse factories and how they map failures to
 * error codes and HTTP statuses, the static timestamped log event of AppLogService, and the basic
 * uptime and process metrics from MetricsCollector.
 */
using System.Text.RegularExpressions;
using SyleRen.Core.Models;
using SyleRen.Core.Services;
using SyleRen.ServiceBase.Models;

public sealed class ServiceTests
{
    [Fact]
    public void ServiceResponseCarriesDataOrMapsTheFailureToCodeAndStatus()
    {
        var ok = ServiceResponse<int>.Ok(42);
        Assert.Equal((true, 42, "Operation completed successfully", (ServiceError?)null), (ok.Success, ok.Data, ok.Message, ok.Error));

        // Exception type picks the code; the most specific type wins (ArgumentNullException is an ArgumentException).
        Assert.Equal("MISSING_ARGUMENT", ServiceResponse<int>.Fail(new ArgumentNullException("id")).Error.Code);
        Assert.Equal("INVALID_ARGUMENT", ServiceResponse<int>.Fail(new ArgumentException("bad")).Error.Code);
        // An explicit statusCode sets the status, and the exception's message becomes the error
        // message.
        var timeout = ServiceResponse.Fail(new TimeoutException("slow"), statusCode: 504);
        Assert.Equal((false, "OPERATION_TIMEOUT", 504, "slow"), (timeout.Success, timeout.Error.Code, timeout.Error.StatusCode, timeout.Error.Message));
        // A failure given as a plain string gets the generic code.
        Assert.Equal("OPERATION_FAILED", ServiceResponse.Fail("no").Error.Code);

        var missing = ServiceResponse<string>.NotFound("Model", 7).Error;
        Assert.Equal((404, "RESOURCE_NOT_FOUND", "Model with ID '7' was not found"), (missing.StatusCode, missing.Code, missing.Message));
        // ToString puts the code in brackets, then the message, then a Details section.
        Assert.StartsWith("[RESOURCE_NOT_FOUND] Model with ID '7' was not found\nDetails:", missing.ToString());
        // Validation errors map each field name to a list of messages and give status 400.
        Assert.Equal(400, ServiceResponse<string>.ValidationError(new() { ["name"] = ["required"] }).Error.StatusCode);
    }

    [Fact]
    public void AppLogServiceStampsEachMessageForItsListeners()
    {
        var heard = new List<string>();
        Action<string> listener = heard.Add;
        // LogMessage is a static event, so the listener is removed in finally to keep it from
        // hearing log lines written by other tests.
        AppLogService.WriteLog("nobody listening"); // no subscriber: no throw
        AppLogService.LogMessage += listener;
        try { AppLogService.WriteLog("tool connected"); }
        finally { AppLogService.LogMessage -= listener; }

        var line = Assert.Single(heard);
        // Each message is prefixed with a bracketed timestamp to the millisecond.
        Assert.Matches(new Regex(@"^\[\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}\] tool connected$"), line);
    }

    [Fact]
    public void MetricsCollectorReportsUptimeAndThisProcessResources()
    {
        // The start time is five minutes back and uptime is measured from it to now, hence the 5
        // to 6 minute range; the resources are those of this test process.
        var metrics = MetricsCollector.CreateBasicMetrics("ModelService", DateTime.UtcNow.AddMinutes(-5));

        Assert.Equal("ModelService", metrics.ServiceName);
        Assert.InRange(metrics.Uptime, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(6));
        Assert.True(metrics.Resources.MemoryUsageMB > 0);
        Assert.True(metrics.Resources.ThreadCount > 0);
    }
}
