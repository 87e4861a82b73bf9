/*
 * TestResult has two pairs of factory methods that put their text in different fields. Passed and
 * Failed fill Message or ErrorMessage, while Success and Failure fill Details. TestSummary keeps
 * its counts separately from its Results list.
 */
namespace SyleRen.Core.Services.Interfaces
{
    public class TestResult
    {
        public bool Result { get; set; }
        public string? ErrorMessage { get; set; }
        public string TestName { get; set; } = "";
        public string Message { get; set; } = "";
        public string Details { get; set; } = "";
        public DateTime TestTime { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// The argument order differs from Success and Failure, where testName comes first.
        /// </summary>
        public static TestResult Passed(string message, string testName = "")
        {
            return new TestResult
            {
                Result = true,
                
                Message = message,
                TestName = testName
            };
        }
        /// <summary>
        /// Message stays empty; the text only goes to ErrorMessage.
        /// </summary>
        public static TestResult Failed(string errorMessage, string testName = "")
        {
            return new TestResult
            {
                Result = false,
                ErrorMessage = errorMessage,
                TestName = testName
            };
        }
        public static TestResult Success(string testName, string details)
        {
            return new TestResult
            {
                TestName = testName,
                Result = true,
                Details = details
            };
        }
        public static TestResult Failure(string testName, string details)
        {
            return new TestResult
            {
                TestName = testName,
                Result = false,
                Details = details
            };
        }
    }

    public class TestSummary
    {
        public List<TestResult> Results { get; set; } = new();
        public DateTime TestTime { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// These counts are set by callers and are not derived from Results.
        /// </summary>
        public int TotalTests { get; set; }
        public int PassedTests { get; set; }
        public int FailedTests { get; set; }
        /// <summary>
        /// Example: 7 passed of 8 gives 0.875. With zero tests it gives 0.0, which avoids dividing
        /// by zero.
        /// </summary>
        public double SuccessRate => TotalTests > 0 ? (double)PassedTests / TotalTests : 0.0;
    }
}
