namespace SyleRen.Core.Enums
{
    /// <summary>
    /// AI interaction modes
    /// </summary>
    public enum InferenceMode
    {
        /// <summary>
        /// Diagnostic mode for analysis
        /// </summary>
        Diagnostic,
        
        /// <summary>
        /// Predictive mode for forecasting
        /// </summary>
        Predictive,
        
        /// <summary>
        /// Advisory mode for recommendations
        /// </summary>
        Advisory,
        
        /// <summary>
        /// Conversational mode for chat
        /// </summary>
        Conversational,
        
        /// <summary>
        /// Strategy mode for planning
        /// </summary>
        Strategy,
        
        /// <summary>
        /// Synthesis mode for combining insights
        /// </summary>
        Synthesis
    }
}
