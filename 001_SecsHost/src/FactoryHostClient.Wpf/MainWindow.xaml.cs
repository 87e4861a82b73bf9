/*
 * Main shell window that places one of five views into a single content host and sends the help
 * menu actions either to a browser or to an offline message box. Each view is created on its first
 * navigation and cached in its field, so switching back reuses the same instance along with its
 * state. The messages view is shown when the window is constructed. Each link action first checks
 * Internet availability. When offline it shows an informational box instead, and when online a
 * failure to open the browser is reported in a box rather than thrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Views;

namespace FactoryHostClient.Wpf
{
    public partial class MainWindow : Window
    {
        private MessageWorkspaceView? _messagesView;
        private TerminalView? _terminalView;
        private WaferProcessingView? _waferProcessingView;
        private TemplatesView? _templatesView;
        private ScriptsView? _scriptsView;

        public MainWindow()
        {
            InitializeComponent();
            Title = ProductVersion.WindowTitle;
            HeaderVersionText.Text = "v" + ProductVersion.Display;
            // The start page goes through the same cache as the button handler, so a later click
            // on Messages finds this instance and does not build a second one.
            NavigateTo(GetOrCreateMessagesView());
        }

        private void OnMessagesClicked(object sender, RoutedEventArgs e)
            => NavigateTo(GetOrCreateMessagesView());

        private void OnTemplatesClicked(object sender, RoutedEventArgs e)
            => NavigateTo(GetOrCreateTemplatesView());

        private void OnTerminalClicked(object sender, RoutedEventArgs e)
            => NavigateTo(GetOrCreateTerminalView());

        private void OnWaferProcessingClicked(object sender, RoutedEventArgs e)
            => NavigateTo(GetOrCreateWaferProcessingView());

        private void OnScriptsClicked(object sender, RoutedEventArgs e)
            => NavigateTo(GetOrCreateScriptsView());

        private void OnContactClicked(object sender, RoutedEventArgs e)
        {
            // When offline, the contact details are shown in a box instead of launching a browser
            // that could not load the page.
            if (!InternetAvailability.IsInternetAvailable())
            {
                MessageBox.Show(
                    "No Internet connection.\n\nEmail: contact@vendor.example",
                    "Contact",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            TryOpenLink("https://vendor.example/contact", "Contact");
        }

        private void OnCheckForUpdatesClicked(object sender, RoutedEventArgs e)
        {
            // The offline box still reports the installed version, so the user gets some version
            // information without a connection.
            if (!InternetAvailability.IsInternetAvailable())
            {
                MessageBox.Show(
                    "Installed SecsHost version: " + ProductVersion.Display + "\n\n" +
                    "Connect to the Internet to discover if a new update is available.",
                    "Update",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            TryOpenLink("https://vendor.example/secshost", "Update");
        }

        private void OnTutorialsClicked(object sender, RoutedEventArgs e)
        {
            if (!InternetAvailability.IsInternetAvailable())
            {
                MessageBox.Show(
                    "Tutorials are available on the GarnoNex Website.",
                    "Tutorials",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            TryOpenLink("https://vendor.example/learning/secshost-mcp", "Tutorials");
        }

        private void OnAboutGarnoNexClicked(object sender, RoutedEventArgs e)
        {
            if (!InternetAvailability.IsInternetAvailable())
            {
                MessageBox.Show(
                    ProductLinks.OfflineAboutBlurb,
                    "Who we Are",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            TryOpenLink("https://vendor.example/about", "Who we Are");
        }

        /// <summary>
        /// Catches any exception from launching the browser and shows it together with the URL, so
        /// a failed launch never escapes the click handler; the box title matches the calling menu
        /// action.
        /// </summary>
        private static void TryOpenLink(string url, string title)
        {
            try
            {
                ProductLinks.OpenInBrowser(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Could not open the page.\n\n" + url + "\n\n" + ex.Message,
                    title,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        private void NavigateTo(UserControl view)
        {
            // Skips the reassignment when the requested view is already hosted, so clicking the
            // current tab again leaves the content as it is.
            if (ReferenceEquals(MainContentHost.Content, view))
            {
                return;
            }

            MainContentHost.Content = view;
        }

        /// <summary>
        /// The ??= operator creates the view only while the field is null, so each view is built at
        /// most once per window and then reused.
        /// </summary>
        private MessageWorkspaceView GetOrCreateMessagesView()
            => _messagesView ??= new MessageWorkspaceView();

        private TerminalView GetOrCreateTerminalView()
            => _terminalView ??= new TerminalView();

        private WaferProcessingView GetOrCreateWaferProcessingView()
            => _waferProcessingView ??= new WaferProcessingView();

        private TemplatesView GetOrCreateTemplatesView()
            => _templatesView ??= new TemplatesView();

        private ScriptsView GetOrCreateScriptsView()
            => _scriptsView ??= new ScriptsView();
    }
}
