using Microsoft.Extensions.DependencyInjection;

namespace GarnoNex.SECSHost;

/// <summary>
/// Minimal process-wide service locator.
/// </summary>
public static class AppServices
{
    /// <summary>
    /// Null until startup assigns it, despite the non-null annotation.
    /// </summary>
    public static IServiceProvider Current { get; set; } = null!;
}
