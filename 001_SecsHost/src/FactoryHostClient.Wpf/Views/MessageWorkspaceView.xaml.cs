/*
 * Code-behind for a WPF user control that takes its view model from AppShellViewModels.Messages
 * and handles the saved-message, connection and HSMS ownership buttons. On load it refreshes the
 * activity log and, once per control instance, hooks log additions so the log viewer scrolls to
 * the end while auto-scroll is on. Connect looks up a stored connection record through this
 * control's own backend service and sends a connect request. On success it records the live
 * connection and marks the host as owner in HsmsOwnershipCoordinator. Yield and reclaim pass the
 * HSMS endpoint to and from MCP through that coordinator, and each action finishes by refreshing
 * the view model's connection status or owner chip.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FactoryHostClient.Wpf.Models;
using FactoryHostClient.Wpf.Services;
using FactoryHostClient.Wpf.ViewModels;
using GarnoNex.SECSHost;

namespace FactoryHostClient.Wpf.Views;

public partial class MessageWorkspaceView : System.Windows.Controls.UserControl
{
    /// <summary>
    /// Each view instance creates its own backend service, which only the connect and disconnect
    /// handlers use.
    /// </summary>
    private readonly SecsBackendService _backend = new SecsBackendService();
    /// <summary>
    /// Loaded can fire more than once for the same control, so this flag keeps later loads from
    /// adding a second CollectionChanged handler and scrolling twice per entry.
    /// </summary>
    private bool _logScrollHooked;

    public MessageWorkspaceView()
    {
        InitializeComponent();
        // Every handler below checks that DataContext is a MessageWorkspaceViewModel and stops, or
        // shows a prompt, if it is not.
        DataContext = AppShellViewModels.Messages;
        Loaded += OnLoaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        if (DataContext is MessageWorkspaceViewModel vm)
        {
            vm.RefreshActivityLogDisplay();
            if (!_logScrollHooked)
            {
                _logScrollHooked = true;
                vm.LogEntries.CollectionChanged += (_, args) =>
                {
                    // Only added entries trigger a scroll, so removals or resets leave the
                    // position alone. Posting at Background priority runs ScrollToEnd after
                    // higher-priority layout work, so the new entry is already measured when the
                    // viewer scrolls.
                    if (vm.AutoScrollLog && args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
                    {
                        Dispatcher.BeginInvoke(
                            System.Windows.Threading.DispatcherPriority.Background,
                            new Action(() => LogScrollViewer?.ScrollToEnd()));
                    }
                };
            }
        }
    }

    /// <summary>
    /// Builds a new context menu on every click from the saved messages of the template bound to
    /// the clicked button. If there are none, no menu is shown.
    /// </summary>
    private void OnSavedMessagesButtonClick(object sender, RoutedEventArgs e)
    {
        if (sender is System.Windows.Controls.Button button &&
            button.DataContext is MessageTemplateSample template &&
            DataContext is MessageWorkspaceViewModel vm)
        {
            var savedMessages = vm.GetSavedMessagesForTemplate(template);
            if (savedMessages.Count > 0)
            {
                var contextMenu = new System.Windows.Controls.ContextMenu();
                ConnectionMenuStyles.ApplyDarkMenuStyle(contextMenu);

                foreach (var msg in savedMessages)
                {
                    var itemPanel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
                    var itemText = new System.Windows.Controls.TextBlock
                    {
                        Text = msg.Name,
                        VerticalAlignment = System.Windows.VerticalAlignment.Center,
                        Margin = new System.Windows.Thickness(0, 0, 8, 0)
                    };
                    // The delete button sits inside the menu item's header, and its Tag carries
                    // the message so the handler can get it back from the sender.
                    var deleteBtn = new System.Windows.Controls.Button
                    {
                        Content = "🗑️",
                        Width = 24,
                        Height = 24,
                        Padding = new System.Windows.Thickness(0),
                        Margin = new System.Windows.Thickness(0),
                        ToolTip = "Delete message",
                        Tag = msg
                    };
                    deleteBtn.Click += async (s, args) =>
                    {
                        // Marking the click handled stops it from bubbling further up toward the
                        // enclosing menu item while a delete is in progress.
                        args.Handled = true;
                        if (s is System.Windows.Controls.Button btn && btn.Tag is SecsMessageDto m)
                        {
                            var result = System.Windows.MessageBox.Show(
                                $"Are you sure you want to delete '{m.Name}'?",
                                "Delete Message",
                                System.Windows.MessageBoxButton.YesNo,
                                System.Windows.MessageBoxImage.Question);
                            if (result == System.Windows.MessageBoxResult.Yes)
                            {
                                await vm.DeleteSavedMessageAsync(m, template);
                                // The menu is not rebuilt after a delete, so it is closed once the
                                // delete completes rather than left showing the removed entry.
                                // Choosing No leaves it open.
                                contextMenu.IsOpen = false;
                            }
                        }
                    };

                    itemPanel.Children.Add(itemText);
                    itemPanel.Children.Add(deleteBtn);

                    var menuItem = new System.Windows.Controls.MenuItem
                    {
                        Header = itemPanel,
                        Tag = msg
                    };
                    // Choosing the item itself, outside the delete button, loads that saved
                    // message into the editor for this template.
                    menuItem.Click += async (s, args) =>
                    {
                        if (s is System.Windows.Controls.MenuItem item && item.Tag is SecsMessageDto selected)
                        {
                            await vm.LoadSavedMessageIntoEditorAsync(selected, template);
                        }
                    };
                    contextMenu.Items.Add(menuItem);
                }

                // The menu is anchored to the button that was clicked.
                contextMenu.PlacementTarget = button;
                contextMenu.IsOpen = true;
            }
        }
    }

    private async void OnConnectClicked(object sender, RoutedEventArgs e)
    {
        // A blank or whitespace connection name counts as no selection.
        if (DataContext is not MessageWorkspaceViewModel vm || string.IsNullOrWhiteSpace(vm.SelectedConnection))
        {
            System.Windows.MessageBox.Show("Select a connection first.", "Connect",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            return;
        }

        try
        {
            // The record is fetched by name. A null record, or a missing IP address, port or
            // device id, stops here, because Port and DeviceId are nullable and are read with
            // .Value below.
            var record = await _backend.GetConnectionAsync(vm.SelectedConnection);
            if (record?.IPAddress is null || record.Port is null || record.DeviceId is null)
            {
                System.Windows.MessageBox.Show(
                    "Connection details are missing. Use Manage… to edit the record.",
                    "Connect",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                return;
            }

            var request = new ConnectDeviceRequest
            {
                ConnectionName = record.Name,
                IPAddress = record.IPAddress,
                Port = record.Port.Value,
                DeviceId = record.DeviceId.Value
            };

            var result = await _backend.ConnectDeviceAsync(request);
            // On success the log line, live marker and owner are set before RefreshHsmsOwnerChip,
            // so the chip reads the updated owner. If no coordinator is running, the owner step is
            // skipped.
            if (result.Success)
            {
                vm.AppendLogLine($">> Connected to {record.Name}.");
                vm.MarkLiveConnected(record.Name);
                HsmsOwnershipCoordinator.Current?.MarkSecsHostOwner(record.Name);
                vm.RefreshHsmsOwnerChip();
            }
            else
            {
                System.Windows.MessageBox.Show(
                    $"Failed to connect to {record.Name}:\n{result.Message}",
                    "Connection Failed",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning);
                // A failed connect changes no ownership state; only the status shown from the
                // backend is refreshed.
                await vm.RefreshConnectionStatusAsync();
            }
        }
        catch (System.Exception ex)
        {
            // Errors from the record lookup or the connect call end up here as an error box, and
            // no view model state is changed.
            System.Windows.MessageBox.Show($"Error connecting:\n{ex.Message}", "Connection Error",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    private async void OnDisconnectClicked(object sender, RoutedEventArgs e)
    {
        // Unlike connect, having no selection returns without a prompt.
        if (DataContext is not MessageWorkspaceViewModel vm || string.IsNullOrWhiteSpace(vm.SelectedConnection))
        {
            return;
        }

        try
        {
            // If the disconnect throws, the log line, owner update and refresh are all skipped and
            // only the error box appears.
            await _backend.DisconnectDeviceAsync(vm.SelectedConnection);
            vm.AppendLogLine($">> Disconnected from {vm.SelectedConnection}.");
            // A failure to update the owner is only logged, so the status and chip refresh below
            // still run.
            try { HsmsOwnershipCoordinator.Current?.MarkIdle(); }
            catch (System.Exception exSync) { vm.AppendLogLine($">> Owner hint update skipped: {exSync.Message}"); }
            await vm.RefreshConnectionStatusAsync();
            vm.RefreshHsmsOwnerChip();
        }
        catch (System.Exception ex)
        {
            System.Windows.MessageBox.Show($"Failed to disconnect:\n{ex.Message}", "Connection Error",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        }
    }

    private async void OnYieldToMcpClicked(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MessageWorkspaceViewModel vm || string.IsNullOrWhiteSpace(vm.SelectedConnection))
        {
            return;
        }

        var coordinator = HsmsOwnershipCoordinator.Current;
        if (coordinator is null)
        {
            System.Windows.MessageBox.Show(
                "Ownership coordinator is not running.",
                "Yield to MCP",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            return;
        }

        // The script service is looked up only if available. When AppServices or the service is
        // missing, this check is skipped and the coordinator decides alone.
        var scripts = AppServices.Current?.GetService(typeof(FactoryHostBackEnd.Interfaces.IScriptService))
            as FactoryHostBackEnd.Interfaces.IScriptService;
        if (scripts is not null && scripts.HasActiveScriptExecution())
        {
            System.Windows.MessageBox.Show(
                "A script is running on this connection. Stop it before yielding.",
                "Yield to MCP",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            return;
        }

        var result = await coordinator.YieldToMcpAsync(vm.SelectedConnection, true);
        if (!result.Ok)
        {
            // The coordinator's "script-running" reason gets the same text as the local check
            // above. Any other reason is shown as it stands.
            var msg = result.Reason == "script-running"
                ? "A script is running on this connection. Stop it before yielding."
                : $"Yield failed: {result.Reason}";
            System.Windows.MessageBox.Show(msg, "Yield to MCP", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return;
        }

        // A result that is Ok but not Yielded logs nothing and refreshes nothing.
        if (result.Yielded)
        {
            vm.AppendLogLine($">> Yielded HSMS for {vm.SelectedConnection} to MCP.");
            await vm.RefreshConnectionStatusAsync();
            vm.RefreshHsmsOwnerChip();
        }
    }

    private async void OnReclaimHsmsClicked(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MessageWorkspaceViewModel vm || string.IsNullOrWhiteSpace(vm.SelectedConnection))
        {
            return;
        }

        var coordinator = HsmsOwnershipCoordinator.Current;
        if (coordinator is null)
        {
            System.Windows.MessageBox.Show(
                "Ownership coordinator is not running.",
                "Reclaim HSMS",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
            return;
        }

        // Reclaim reports success as a bool. Only on success is the connection marked live again.
        var reclaimed = await coordinator.ReclaimFromMcpAsync(vm.SelectedConnection);
        if (reclaimed)
        {
            vm.MarkLiveConnected(vm.SelectedConnection);
            vm.AppendLogLine($">> Reclaimed HSMS for {vm.SelectedConnection} from MCP.");
        }
        else
        {
            System.Windows.MessageBox.Show(
                $"Failed to reconnect to {vm.SelectedConnection} after reclaim. Check that MCP released the endpoint.",
                "Reclaim HSMS",
                System.Windows.MessageBoxButton.OK,
                System.Windows.MessageBoxImage.Warning);
        }

        // The owner chip is refreshed whether or not the reclaim succeeded.
        vm.RefreshHsmsOwnerChip();
    }

    private void OnManageConnectionsClicked(object sender, RoutedEventArgs e)
    {
        // The dialog is modal and owned by the window hosting this control. Any ConnectionsChanged
        // raised while it is open reloads the view model right away.
        var dialog = new ConnectionManagerDialog
        {
            Owner = Window.GetWindow(this)
        };
        dialog.ConnectionsChanged += async (_, _) => await RefreshViewModelAsync();
        dialog.ShowDialog();
    }

    private Task RefreshViewModelAsync()
    {
        // Returns a completed task when DataContext is not the workspace view model, so callers
        // can always await the result.
        return DataContext is MessageWorkspaceViewModel vm ? vm.ReloadAsync() : Task.CompletedTask;
    }
}
