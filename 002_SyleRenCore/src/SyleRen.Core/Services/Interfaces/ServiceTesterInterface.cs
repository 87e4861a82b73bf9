using System.Threading.Tasks;

namespace SyleRen.Core.Services.Interfaces;

/// <summary>
/// Service Tester interface used for evaluating microservice instances
/// </summary>
public interface IServiceTester
{
    /// <summary>
    /// Name of the service being tested
    /// </summary>
    string ServiceName { get; }

    /// <summary>
    /// Basic test - health or basic endpoint call
    /// </summary>
    /// <returns>Test result</returns>
    Task<TestResult> RunBasicTestAsync();

    /// <summary>
    /// Comprehensive test suite - multiple test methods combined
    /// </summary>
    /// <returns>Test summary</returns>
    Task<TestSummary> RunComprehensiveTestsAsync();
}
