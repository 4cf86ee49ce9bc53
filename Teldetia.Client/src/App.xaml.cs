/*
 * Starts the WPF client as a single instance and picks its first window. When another process with
 * the same name is running, it brings that copy's window forward and shuts down. Otherwise it
 * raises its own priority and opens Register or MainWindow. Failures while creating that window,
 * and later unhandled exceptions, all go to HandleUnhandledException, which shuts the application
 * down. On exit, buffered Trace output is flushed.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Teldetia.Client.LogManger;
using Teldetia.Client.Properties;

namespace Teldetia.Client
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        [DllImport("User32.dll", CharSet = CharSet.Unicode)]
        public static extern int ShowWindowAsync(IntPtr hWnd, int swCommand);

        private void Application_Startup_1(object sender, StartupEventArgs e)
        {

            // The list includes this process itself, so a length of 1 means no other copy is
            // running.
            var processList=Process.GetProcessesByName("Teldetia.Client");
            if (processList.Length <= 1)
            {
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.RealTime;

                try
                {
                    Window window;
                    // Any command-line argument opens Register, whatever the saved isRegistred
                    // setting says.
                    if (e.Args.Length > 0)
                    {

                        window = new Register();
                    }
                    else
                    {
                        if (Settings.Default.isRegistred)
                            window = new MainWindow();
                        else
                            window = new Register();
                    }
                    window.Show();
                }
                catch (Exception ex)
                {

                    // If building or showing the first window throws, the application shuts down.
                    HandleUnhandledException(ex);
                }
                // This hook is attached only after the first window is shown. Exceptions thrown
                // before that point are handled by the catch above.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            }
            else
            {
                // Win32 show commands: 6 minimizes and 9 restores. Doing both brings the running
                // copy's window to the front; then this copy, which opened no window, ends.
                ShowWindowAsync(processList[0].MainWindowHandle, 6);
                ShowWindowAsync(processList[0].MainWindowHandle, 9);
                Shutdown();
            }
        }

        private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            HandleUnhandledException(e);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e);
        }

        /// <summary>
        /// The argument is ignored. Every route ends in a plain shutdown, with no logging and no
        /// message.
        /// </summary>
        private static void HandleUnhandledException(object o)
        {
            App.Current.Shutdown();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Writes out buffered Trace output so it is not lost when the process ends.
            System.Diagnostics.Trace.Flush();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            HandleUnhandledException(e);
        }
    }
}
