namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Priority level of notification
    /// </summary>
    public enum NotificationPriority
    {
        /// <summary>
        /// Low priority notification
        /// </summary>
        Low,

        /// <summary>
        /// Normal priority notification
        /// </summary>
        Normal,

        /// <summary>
        /// High priority notification
        /// </summary>
        High,

        /// <summary>
        /// Urgent priority notification
        /// </summary>
        Urgent,

        /// <summary>
        /// Critical priority notification
        /// </summary>
        Critical
    }
}
