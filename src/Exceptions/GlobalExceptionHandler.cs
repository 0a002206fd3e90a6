/*
 * Hooks process-wide exception sources at construction: AppDomain unhandled exceptions, unobserved
 * task exceptions and, once the application starts, dispatcher exceptions. Dispatcher and task
 * exceptions are logged and flushed, shown in a window queued on the current dispatcher, and then
 * marked handled or observed so the application keeps running. AppDomain exceptions are logged and
 * end the process, with the exception's HResult as the exit code.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using NLog;

namespace Torteza.Exceptions
{
    internal class GlobalExceptionHandler
    {
        private readonly ILogger _logger;
        private readonly Application _application;

        public GlobalExceptionHandler(Application application, ILogger logger)
        {
            _application = application;
            _logger = logger;
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;
            TaskScheduler.UnobservedTaskException += TaskSchedulerUnobservedException;
            // The dispatcher handlers are attached only when Startup is raised, so they are not
            // active before it.
            _application.Startup += delegate
            {
                _application.Dispatcher.UnhandledException += DispatcherUnhandledException;
                _application.Dispatcher.UnhandledExceptionFilter += DispatcherUnhandledExceptionFilter;
            };
        }

        private void DispatcherUnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs ex)
        {
            // RequestCatch routes the exception to the UnhandledException event rather than
            // letting it propagate.
            ex.RequestCatch = true;

        }

        private void TaskSchedulerUnobservedException(object sender, UnobservedTaskExceptionEventArgs args)
        {
            // Flatten collapses nested AggregateExceptions, so the log and the window list the
            // inner exceptions at one level.
            var exception = args.Exception.Flatten();
            var prefix = $"{nameof(TaskSchedulerUnobservedException)}";
            ExceptionLog(sender, exception, prefix);
            ShowExceptionWindow(exception, prefix);
            // Marking the exception observed keeps the task scheduler from escalating it.
            args.SetObserved();
        }

        private void DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            var prefix = $"{nameof(DispatcherUnhandledException)}";
            ExceptionLog(sender, args.Exception, prefix);
            ShowExceptionWindow(args.Exception, prefix);
            // Handled stops the exception from crashing the dispatcher loop after it is logged and
            // shown.
            args.Handled = true;
        }

        private void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = ExtractExceptionObject(args);
            ExceptionLog(sender, exception, $"{nameof(AppDomainUnhandledException)} (IsTerminating = {args.IsTerminating})");
            // The HResult is written as hex, so an HResult of -2 appears as 0xFFFFFFFE.
            _logger.Fatal($"Environment exit with code: 0x{exception.HResult:X}");
            // The flush comes before Environment.Exit, so buffered log entries are written before
            // the process ends.
            LogManager.Flush();
            Environment.Exit(exception.HResult);
        }

        private Exception ExtractExceptionObject(UnhandledExceptionEventArgs args)
        {
            // ExceptionObject can be any object, and a non-Exception value is wrapped so that
            // Message and HResult are always available.
            return args.ExceptionObject as Exception
                   ?? new UnknownAppDomainException($"Unknown exception object: {args.ExceptionObject}");
        }

        private void ExceptionLog(object sender, Exception exception, string prefix)
        {
            var desc = $"{prefix}. Source: {sender}. Exception message: {exception.Message}";
            _logger.Error(exception, desc);
            LogManager.Flush();
        }

        private void ShowExceptionWindow(Exception ex, string prefix)
        {
            // The window is queued with BeginInvoke rather than built inline, and nothing is shown
            // when Application.Current is null.
            Application.Current?.Dispatcher.BeginInvoke(
                new Action(
                    () =>
                    {
                        try
                        {
                            var window = new ExceptionWindow(_logger);
                            window.DataContext = new ExceptionWindowModel(ex, prefix);
                            window.Show();
                        }
                        catch (Exception e)
                        {
                            // Creation failures are logged instead of rethrown, so a broken window
                            // cannot raise yet another unhandled exception.
                            _logger.Error($"Can't create ExceptionWindow: {e}");
                        }
                    }));
        }
    }
}
