/*
 * Seven alert notification channels, implicitly numbered 0 to 6, with Email as the default value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Metrics;

/// <summary>
/// Notification channels for alerts
/// </summary>
[Serializable]
public enum NotificationChannel
{
    Email,
    SMS,
    Slack,
    Teams,
    PagerDuty,
    Webhook,
    Push
}
