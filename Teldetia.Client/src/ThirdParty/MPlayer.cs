/*
 * Runs an external mplayer.exe in slave mode, drawing video into the window handle given at
 * construction, and controls it with text commands written to its standard input. Init must run
 * first: it starts or restarts the process and captures its input stream. Play, Pause, Stop,
 * SetVolume and the other commands build strings and pass them through SendCommand, which drops
 * them when no live process exists. Dispose kills the process and releases it and the stream.
 */
using System;
using System.Diagnostics;
using System.IO;
using log4net;

namespace Teldetia.Client.ThirdParty
{
    public class MPlayer : IDisposable
    {
        Process mplayer;
        IntPtr hwd;
        StreamWriter stdIn;
        /// <summary>
        /// Reports true only when a process object exists, has a handle and has not exited; an
        /// InvalidOperationException from HasExited counts as exited.
        /// </summary>
        public bool HasMPlayerInstance
        {
            get
            {
                if (mplayer == null || mplayer.Handle == IntPtr.Zero)
                {
                    return false;
                }
                else
                {
                    bool exited = false;
                    try
                    {
                        exited = mplayer.HasExited;
                    }
                    catch (InvalidOperationException)
                    {
                        exited = true;
                    }
                    return !exited;
                }
            }
        }


        private bool disposed = false;

        private string ApplicationaPath = AppDomain.CurrentDomain.BaseDirectory;

        public MPlayer(IntPtr handle)
        {
            hwd = handle;
        }

        public void Init(double height, double width)
        {
            try
            {
                // Killing and disposing a live player first keeps two processes from drawing into
                // the same window.
                if (HasMPlayerInstance)
                {
                    this.mplayer.Kill();
                    this.mplayer.Dispose();
                    this.mplayer = null;
                }
                this.mplayer = new Process();
                this.mplayer.StartInfo.CreateNoWindow = true;
                this.mplayer.StartInfo.UseShellExecute = false;
                this.mplayer.StartInfo.RedirectStandardError = true;
                this.mplayer.StartInfo.RedirectStandardInput = true;
                this.mplayer.StartInfo.RedirectStandardOutput = true;
                this.mplayer.StartInfo.FileName = ApplicationaPath + "\\ThirdParty\\mplayer.exe";
                // The aspect ratio is width over height, written over 1, so width 1000 and height
                // 500 give "-aspect 2/1".
                this.mplayer.StartInfo.Arguments += "-slave -quiet -idle -aspect " + width / height + "/" + 1 + " -v -ontop -vo direct3d";
                // The window handle is passed with -wid so the video is drawn into that window,
                // and the scale filter reuses the same width and height.
                this.mplayer.StartInfo.Arguments += " -wid " + hwd + " -vf scale=" + width + ":" + height + " ";
                mplayer.Start();
                this.stdIn = this.mplayer.StandardInput;
                this.stdIn.AutoFlush = true;

                // Starting asynchronous reads keeps draining the redirected output and error
                // streams, so the child does not stall on full pipes.
                this.mplayer.BeginOutputReadLine();
                this.mplayer.BeginErrorReadLine();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Play(string path, bool pausing)
        {
            // Escaping keeps the path a single quoted argument, so C:\a"b becomes "C:\\a\"b", and
            // stripping line breaks stops the path from splitting into extra commands.
            string cmd = "loadfile \"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", string.Empty).Replace("\n", string.Empty) + "\" 1";

            if (pausing)
            {
                // Adding a newline puts pause on its own line, so a single WriteLine sends two
                // commands.
                cmd += Environment.NewLine + "pause ";
            }
            SendCommand(cmd);
        }

        public void HideOSD(bool pausing)
        {
            this.SendCommand(((pausing) ? "pausing " : string.Empty) + "osd level 0");
        }

        public void Pause()
        {
            this.SendCommand("pause ");
        }

        public void Stop()
        {
            this.SendCommand("stop ");
        }

        public void Step()
        {
            this.SendCommand("pt_step 1 ");
        }

        public void Quit()
        {
            this.SendCommand("quit ");
        }


        public void SetVolume(int volPercent, bool pausing)
        {
            // The volume value is passed through unchanged; no range check happens here.
            this.SendCommand((((pausing) ? "pausing " : string.Empty) + "volume " + volPercent + " 1"));
        }

        private void SendCommand(string command)
        {
            // Commands sent before Init, or after the process has exited, are dropped silently.
            if (this.HasMPlayerInstance)
            {
                this.stdIn.WriteLine(command);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The disposed flag makes repeated calls do nothing. Clearing the fields makes
        /// HasMPlayerInstance report false afterwards.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (this.HasMPlayerInstance)
                    {
                        this.mplayer.Kill();
                    }
                    this.mplayer?.Dispose();
                    if (this.stdIn != null)
                    {
                        this.stdIn.Dispose();
                    }
                }

                this.mplayer = null;
                this.stdIn = null;

                disposed = true;
            }
        }

        #endregion
    }
}
