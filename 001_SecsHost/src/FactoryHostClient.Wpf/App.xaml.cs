/*
 * Starts the WPF client by building the service provider, publishing it through a static holder,
 * initializing the store and starting HSMS ownership coordination, all before any window exists.
 * If any of these steps throws, an error box is shown and the app shuts down with exit code -1
 * without creating the main window. On exit, the coordinator is disposed before the provider.
 */
using System;
using System.Windows;
using GarnoNex.SECSHost;
using FactoryHostClient.Wpf.Services;
using Microsoft.Extensions.DependencyInjection;

namespace FactoryHostClient.Wpf
{
    public partial class App : Application
    {
        private IServiceProvider? _services;
        private HsmsOwnershipCoordinator? _ownership;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                _services = Bootstrap.BuildServiceProvider(false);
                AppServices.Current = _services;
                Bootstrap.InitializeStore(_services);
                // Decides HSMS (TCP) ownership before MainWindow is constructed.
                _ownership = HsmsOwnershipCoordinator.Start(_services);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to start the SECS host backend:\n\n" + ex.Message,
                    "GarnoNex SECS Host", MessageBoxButton.OK, MessageBoxImage.Error);
                // The return is needed because Shutdown only requests the exit; without it the
                // main window would still be constructed and shown.
                Shutdown(-1);
                return;
            }

            var window = new MainWindow();
            MainWindow = window;
            window.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // The null-conditional calls cover a startup failure that happened before these fields
            // were assigned.
            _ownership?.Dispose();
            (_services as IDisposable)?.Dispose();
            base.OnExit(e);
        }
    }
}
