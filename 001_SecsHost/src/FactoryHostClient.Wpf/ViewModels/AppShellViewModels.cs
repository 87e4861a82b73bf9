namespace FactoryHostClient.Wpf.ViewModels;

/// <summary>
/// View models the shell shares: the one message workspace that the Messages page and the
/// HSMS ownership coordinator both use.
/// </summary>
public static class AppShellViewModels
{
    /// <summary>
    /// One instance for the process; the coordinator's yield falls back to its SelectedConnection.
    /// </summary>
    public static MessageWorkspaceViewModel Messages { get; } = new();
}
