/*
 * A WPF window that shows two status strings and writes a small JSON marker file into the
 * configured library folder. Code on any thread can use the Status and RequiredFilesStatus setters
 * or UpdateStatusMarkerFile. Each one checks CheckAccess; off the UI thread it queues the work
 * through Dispatcher.BeginInvoke, and otherwise it runs the work directly.
 */
using System;
using System.Windows;
using System.IO;
using Teldetia.Client.Properties;

namespace Teldetia.Client
{
    public partial class ClientInfo : Window
    {        
        public delegate void StatusDelegate(string status);
        public delegate void UpdateStatusFile();

        public ClientInfo()
        {
            InitializeComponent();
        }
        public string Status
        {
            // This property is write-only. From a background thread, BeginInvoke returns at once,
            // so the text changes later on the UI thread, not before the setter returns.
            set
            {
                if (!CheckAccess())
                    Dispatcher.BeginInvoke(
                        new StatusDelegate(SetStatus), value);
                else
                    SetStatus(value);
            }
        }
        public string RequiredFilesStatus
        {
            set
            {
                if (!CheckAccess())
                    Dispatcher.BeginInvoke(
                        new StatusDelegate(SetRequiredFilesStatus), value);
                else
                    SetRequiredFilesStatus(value);
            }
        }

        public void SetRequiredFilesStatus(string status)
        {
            requiredfileStatus.Content = status;
        }

        public void SetStatus(string status)
        {
            txtStatus.Text = status;

        }

        public void UpdateStatusMarkerFile()
        {
            if (!CheckAccess())
            {
                Dispatcher.BeginInvoke(new UpdateStatusFile(updateStatusFile));
            }
            else
            {
                updateStatusFile();
            }
        }

        // Updates the marker file to indicate the Player is up and running.
        private void updateStatusFile()
        {
            // The whole file is replaced on each call. The timestamp uses the current culture's
            // format, state and xmdsLastActivity are empty, and the interval is written as the
            // quoted string "300".
            File.WriteAllText(Path.Combine(Settings.Default.LibraryPath, "report.json"), "{\"lastActivity\":\"" + DateTime.Now.ToString()
                    + "\",\"state\":\"" + ""
                    + "\",\"xmdsLastActivity\":\"" + ""
                    + "\",\"xmdsCollectInterval\":\"" + 300
                    + "\"}");
        }
    }
}
