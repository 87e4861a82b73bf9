namespace SyleRen.Core.Models;

/// <summary>
/// Category of notification
/// </summary>
public enum NotificationCategory
{
    /// <summary>
    /// Maintenance-related notification
    /// </summary>
    Maintenance,

    /// <summary>
    /// Safety-related notification
    /// </summary>
    Safety,

    /// <summary>
    /// Production-related notification
    /// </summary>
    Production,

    /// <summary>
    /// Quality control notification
    /// </summary>
    Quality,

    /// <summary>
    /// Shift handoff notification
    /// </summary>
    ShiftHandoff,

    /// <summary>
    /// Equipment status notification
    /// </summary>
    Equipment,

    /// <summary>
    /// Process-related notification
    /// </summary>
    Process,

    /// <summary>
    /// System notification
    /// </summary>
    System,

    /// <summary>
    /// General alert
    /// </summary>
    Alert,

    /// <summary>
    /// Recipe-related notification
    /// </summary>
    Recipe,

    /// <summary>
    /// User-related notification
    /// </summary>
    User
}

/// <summary>
/// Notification status
/// </summary>
public enum NotificationStatus
{
    /// <summary>
    /// Notification is pending delivery
    /// </summary>
    Pending,

    /// <summary>
    /// Notification has been sent
    /// </summary>
    Sent,

    /// <summary>
    /// Notification has been delivered
    /// </summary>
    Delivered,

    /// <summary>
    /// Notification has been read by the user
    /// </summary>
    Read,

    /// <summary>
    /// Notification was dismissed by the user
    /// </summary>
    Dismissed,

    /// <summary>
    /// Notification delivery failed
    /// </summary>
    Failed,

    /// <summary>
    /// Notification has expired
    /// </summary>
    Expired
}
