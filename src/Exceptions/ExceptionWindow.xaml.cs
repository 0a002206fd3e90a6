/*
 * Error dialog that lets the user end the process, carry on, open the log folder or start a
 * support email. The exception comes from the ExceptionWindowModel set as DataContext, and the
 * email text is read from the Handler and RawException controls defined in the XAML. Ending the
 * process goes through ShutDown, which uses the exception's HResult as the exit code and flushes
 * NLog before the application shuts down. Continuing only closes the window, which logs the close
 * through OnExceptionWindowClosed.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using Torteza.Logging;
using NLog;
using Prism.Ioc;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors.Core;
using System.ComponentModel;
using GlavSoft.RemoteCoreSDK;

namespace Torteza.Exceptions
{
    /// <summary>
    /// Interaction logic for ExceptionWindow.xaml
    /// </summary>
    public partial class ExceptionWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Dependency property so XAML can bind a button to the mail action; its default is null
        /// until the constructor assigns the command.
        /// </summary>
        public static readonly DependencyProperty MailToSupportCommandProperty =
            DependencyProperty.Register(nameof(MailToSupportCommand), typeof(System.Windows.Input.ICommand), typeof(ExceptionWindow), new PropertyMetadata(null));

        private readonly ILogger _logger;

        public ExceptionWindow(ILogger logger)
        {
            _logger = logger;
            InitializeComponent();
            // Set after InitializeComponent; the command passes the binding's parameter to
            // MailToSupport, which does not read it.
            MailToSupportCommand = new ActionCommand(MailToSupport);

            // Takes the main window as owner only when that is another window already shown: before
            // the shell exists this window is itself MainWindow, and an unshown shell has no handle.
            // With no owner, CenterOwner has nothing to center on.
            if (Application.Current?.MainWindow is { IsVisible: true } mainWindow) Owner = mainWindow;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public System.Windows.Input.ICommand MailToSupportCommand
        {
            get => (System.Windows.Input.ICommand)GetValue(MailToSupportCommandProperty);
            set => SetValue(MailToSupportCommandProperty, value);
        }

        private void OnExitAppClick(object sender, RoutedEventArgs e)
        {
            ShutDown();
        }

        private void OnContinueAppClick(object sender, RoutedEventArgs e)
        {
            _logger?.Debug("Attempt to continue application");
            Close();
        }

        private void OnExceptionWindowClosed(object sender, EventArgs e)
        {
            _logger?.Debug("Closing exception window");
        }

        private void ShutDown()
        {
            ExceptionWindowModel model = DataContext as ExceptionWindowModel;
            
            // Falls back to -1 when DataContext is not an ExceptionWindowModel. The X format
            // prints the two's-complement bits, so an HResult of -2146233088 is logged as
            // 0x80131500.
            int exitCode = model?.Exception.HResult ?? -1;
            _logger?.Fatal($"Shutdown application on Window exception click. Exit code: 0x{exitCode:X}");
            // Flushed before Shutdown so that buffered or asynchronous NLog targets write the
            // Fatal entry before the process exits.
            LogManager.Flush();
            Application.Current.Shutdown(exitCode);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses the text currently shown in the Handler and RawException controls, so the email
        /// matches what the user sees in the dialog.
        /// </summary>
        private void MailToSupport(object obj)
        {
            // Construct the email body
            string emailBodyContent = "Please, specify the application version and describe your issue here. Also attach the log file located in: %AppData%\\Torteza\\logs. \n\n---------------------------------------\nThe error details is automatically added to this email:\n\n" +
                $"Exception handler: {Handler.Text}.\n" +
                $"Exception:\n{RawException.Text}";

            // EscapeDataString percent-encodes the whole body so that newlines, ampersands and
            // spaces survive inside the mailto query. The shell then opens the URI with the
            // default mail handler, and any failure is logged, flushed and shown in a message box
            // rather than thrown out of the command.
            try
            {
                // URL encode the entire email body
                emailBodyContent = Uri.EscapeDataString(emailBodyContent);

                // Build the mailto link
                string mailToLink = $"mailto:support@helpdesk.example?Subject=Torteza Exception Report&Body={emailBodyContent}";

                // Open the mailto link using Process.Start
                Process.Start(new ProcessStartInfo(mailToLink) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // Handle the exception and display a user-friendly message
                var errorMessage = $"Error sending support email: {ex.Message}";
                _logger.Error(ex, errorMessage);

                LogManager.Flush();
                MessageBox.Show(errorMessage, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }

        private void OnLogsClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens Explorer at the log folder. A failure is logged and flushed but is not
                // shown to the user.
                Process.Start("explorer.exe", LoggerProvider.LogPath);
            }
            catch (Exception ex)
            {
                _logger.Error<LogMetaInformation>("Error open log directory", new(nameof(ExceptionWindow), ex));

                LogManager.Flush();
            }
        }
    }
}
