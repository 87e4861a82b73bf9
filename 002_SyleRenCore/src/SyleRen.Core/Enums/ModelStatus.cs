namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Status of an AI model in the system
    /// </summary>
    public enum ModelStatus
    {
        /// <summary>
        /// Model is being imported
        /// </summary>
        Importing,
        
        /// <summary>
        /// Model is available for use
        /// </summary>
        Available,
        
        /// <summary>
        /// Model is currently in use
        /// </summary>
        InUse,
        
        /// <summary>
        /// Model is being trained
        /// </summary>
        Training,
        
        /// <summary>
        /// Model is being validated
        /// </summary>
        Validating,
        
        /// <summary>
        /// Model has been archived
        /// </summary>
        Archived,
        
        /// <summary>
        /// Model is deprecated and should not be used
        /// </summary>
        Deprecated,
        
        /// <summary>
        /// Model import or operation failed
        /// </summary>
        Failed,
        
        /// <summary>
        /// Model is being deleted
        /// </summary>
        Deleting
    }
}
