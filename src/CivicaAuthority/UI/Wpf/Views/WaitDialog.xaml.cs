using System;
using System.Threading;
using System.Windows;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.CivicaAuthority.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for WaitDialog.xaml
    /// </summary>
    public partial class WaitDialog
    {
        public ILogger Logger { get; }
        public CancellationTokenSource Cts { get; }

        public WaitDialog(ILogger logger, CancellationTokenSource cts)
        {
            Logger = logger;
            Cts = cts;

            InitializeComponent();
        }

        /// <summary>
        /// Runs the dialog with its own message loop on a separate STA thread so the calling thread
        /// stays free for the long lookup.
        /// </summary>
        public static WaitDialog ShowOnNewThread(ILogger logger, CancellationTokenSource cts)
        {
            WaitDialog wait_dialog = null;
            // Signalled once construction has finished or failed, so the caller never waits for
            // ShowDialog, which blocks until the window closes.
            AutoResetEvent wait_handle = new AutoResetEvent(false);
            
            Thread thread = new Thread(() =>
            {
                try
                {
                    try
                    {
                        wait_dialog = new WaitDialog(logger, cts);
                    }
                    finally
                    {
                        // In the event that wait_dialog creation fails, still signal the wait_handle.
                        wait_handle.Set();
                    }

                    // If the constructor threw, wait_dialog is null here and the resulting
                    // exception is logged by the outer catch.
                    wait_dialog.ShowDialog();
                }
                catch (Exception e)
                {
                    logger.LogException(LogLevel.Error, e, true);
                }
            });

            // WPF windows need an STA thread; TrySetApartmentState returns false instead of
            // throwing if the state cannot be set.
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();

            // Wait up-to 10 seconds for WaitDialog creation on new thread. Once signalled the
            // thread no longer uses the handle, so it is disposed.
            if (wait_handle.WaitOne(TimeSpan.FromSeconds(10)))
                wait_handle.Dispose();

            return wait_dialog;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.LogDebugMessage(LogLevel.Info, @"Loading WaitDialog");
        }
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skips a second Cancel and its log entry when the button is clicked again.
                if (Cts.IsCancellationRequested == false)
                {
                    Logger.LogDebugMessage(LogLevel.Info, @"Requesting cancel");
                    Cts.Cancel();
                }
            }
            catch (ObjectDisposedException)
            {
                // ObjectDisposedException during cancel should be ignored
            }
            catch (Exception exception)
            {
                Logger.LogException(LogLevel.Error, exception);
            }

        }


        /// <summary>
        /// Safely closes the current instance on the correct thread
        /// </summary>
        public void SafeClose()
        {
            try
            {
                // The Dispatcher invoke needs to be at Normal priority to ensure the UI updates are processed in the queue first
                Dispatcher.Invoke(Close, System.Windows.Threading.DispatcherPriority.Normal);
            }
            catch (Exception e)
            {
                Logger.LogException(LogLevel.Error, e);
            }
        }
    }
}
