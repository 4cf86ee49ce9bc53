/*
 * Plays a video file in its region through an external player drawn into a hosted control's
 * window. When the control loads, it starts the player on the file, asks the player executable for
 * the file's length and arms a one-shot timer. That timer sets an expiry flag two seconds before
 * the end. The overridden base tick ignores every tick until the flag is set, then lets base
 * handling run and stops and disposes the player, so the region's end follows the video rather
 * than Duration. clear and Unloaded both quit and dispose the player.
 */
using Teldetia.Client.Managers;
using Teldetia.Client.Models;
using Teldetia.Client.ThirdParty;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Summary description for Video.
    /// </summary>
    public partial class VideoMplayer : BaseMedia
    {
        #region Delegates

        public delegate void mplayerend();

        public event mplayerend onmplayerend;

        #endregion
        #region Fields

        private string _filePath;
        /// <summary>
        /// Set only by mplayer_tick; until then timer_Tick does nothing.
        /// </summary>
        private bool _expired = false;
        MPlayer mplayer;
        
        private DispatcherTimer _mplayerDispatcher;
        #endregion
        #region Constructor

        /// <summary>
        /// Constructor for class
        /// </summary>
        /// <param name="option">options pased from xml</param>
        /// <param name="requiredFileManager">File Manager</param>
        public VideoMplayer(RegionOptions option, RequiredFileManager requiredFileManager)
          : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();

            // Set the width and height
            Height = option.height;
            Width = option.width;

            _filePath = option.uri;

            // Hook up loaded
            Loaded += MainWindowLoaded;
        }

        #endregion
        #region View stuff
        private void MainWindowLoaded(object sender, RoutedEventArgs e)
        {
            mplayer = new MPlayer(mPlayerWPFControl1.Handle);

            mplayer.Init(Height, Width);
            mplayer.Play(_filePath, false);
            _mplayerDispatcher = new DispatcherTimer();

            // GetLength runs a second player process and waits for its output, so this handler
            // returns only after the probe finishes.
            double time = GetLength(_filePath);
            int t_sec = (int)time;
            double t_mlsec = (time - Math.Truncate(time)) * 1000;
            
            int t_s_m = (int)t_mlsec;
            // The region ends 2 seconds before the reported length, for example 12.5 becomes 12
            // seconds plus 500 minus 2000 milliseconds, 10.5 seconds; lengths under 2 seconds end
            // at once.
            _mplayerDispatcher.Interval = TimeSpan.FromMilliseconds(Math.Max(0, t_sec * 1000 + t_s_m - 2000));
            _mplayerDispatcher.Tick += mplayer_tick;
            _mplayerDispatcher.Start();

        }

        public void setMPVisible()
        {
            this.Visibility = Visibility.Visible;
        }
        #endregion
        #region Overrides

        public override void RenderMedia()
        {
            Duration = 1;

            base.RenderMedia();
        }

        #endregion

        /// <summary>
        /// Stops its own timer first, so this fires once per load.
        /// </summary>
        protected  void mplayer_tick(object sender, EventArgs e)
        {
            _mplayerDispatcher.Stop();
            _expired = true;

        }
        protected override void timer_Tick(object sender, EventArgs e)
        {
                if (_expired)
                {
                    base.timer_Tick(sender, e);
                    if (mplayer != null)
                    {
                        mplayer.Stop();
                        mplayer.Dispose();
                    }
                }
           
        }

       

          /// <summary>
          /// Runs the bundled player from the ThirdParty folder under the application directory
          /// with no audio or video output and zero frames, only to print identify lines, then
          /// parses the last ID_LENGTH line. Quotes are removed from the path so it stays one
          /// quoted argument. A missing line or an unparseable value gives 10 seconds.
          /// </summary>
          public double GetLength(string path)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;

            Process proc = new Process();
            double length = 0;
            string res = "";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            proc.StartInfo.RedirectStandardOutput = true;
            proc.StartInfo.RedirectStandardError = true;


            proc.StartInfo.FileName = dir + @"\ThirdParty\mplayer.exe";
            proc.StartInfo.Arguments = string.Format("-loop 1 -identify -ao null -vo null -frames 0 {0} \"{1}\"", "1", (path ?? string.Empty).Replace("\"", string.Empty));

            proc.Start();
            // The error stream is drained in the background, so the player cannot block on it
            // while its output is read to the end.
            proc.BeginErrorReadLine();

            string line;
            // ReadToEnd waits until the player closes its output, so the whole identify output is
            // captured before the process object is disposed.
            StringReader input = new StringReader(proc.StandardOutput.ReadToEnd());
            proc.Dispose();

            while ((line = input.ReadLine()) != null)
            {
                if (line.StartsWith("ID_LENGTH"))
                {
                    // Skips the 10 characters of "ID_LENGTH=", so "ID_LENGTH=12.50" gives "12.50";
                    // a later matching line overwrites an earlier one.
                    res = line.Substring(10);

                }
            }
            try
            {
                // The player prints the length with a dot, whatever the machine's culture.
                length = Convert.ToDouble(res, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                // Also reached when no ID_LENGTH line was printed, because the empty string does
                // not parse.
                length = 10;
            }

            return length;
        }

        private void mPlayerWPFControl1_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        #region Clear stuff
        /// <summary>
        /// Removing the expiry handler keeps a pending one-shot tick from setting the flag after
        /// the player has been quit and disposed.
        /// </summary>
        public override void clear()
        {
            if (_mplayerDispatcher != null)
                _mplayerDispatcher.Tick -= mplayer_tick;
            if (mplayer != null)
            {
                mplayer.Quit();
                mplayer.Dispose();
            }
            base.clear();
        }
        #endregion

        /// <summary>
        /// Mirrors clear without base cleanup, and also unhooks the Loaded handler so that loading
        /// into the tree again does not start a second player.
        /// </summary>
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
                Loaded -= MainWindowLoaded;
                if (_mplayerDispatcher != null)
                    _mplayerDispatcher.Tick -= mplayer_tick;
            if (mplayer != null)
            {
                mplayer.Quit();
                mplayer.Dispose();
            }
        }
    }
}
