namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Draft is 0 and the default for a new test. Values follow declaration order, with Completed 4
    /// and EarlyStopped 5, so inserting a member shifts every later value and changes what stored
    /// numbers mean.
    /// </summary>
    public enum TestStatus
    {
        /// <summary>
        /// Test has been created but not yet scheduled to run
        /// </summary>
        Draft,
        
        /// <summary>
        /// Test is scheduled to run at a specified time
        /// </summary>
        Scheduled,
        
        /// <summary>
        /// Test is currently running
        /// </summary>
        Running,
        
        /// <summary>
        /// Test is temporarily paused (can be resumed)
        /// </summary>
        Paused,
        
        /// <summary>
        /// Test completed successfully with all samples processed
        /// </summary>
        Completed,

        /// <summary>
        /// Test stopped early (before all planned samples) - can be saved or discarded
        /// </summary>
        EarlyStopped,

        /// <summary>
        /// Test has been cancelled by the user
        /// </summary>
        Cancelled,

        /// <summary>
        /// Test failed due to system errors or other issues
        /// </summary>
        Failed,

        /// <summary>
        /// Test data is being analyzed for patterns and insights
        /// </summary>
        Analyzing,

        /// <summary>
        /// Test has been archived and is no longer active
        /// </summary>
        Archived
    }
}
