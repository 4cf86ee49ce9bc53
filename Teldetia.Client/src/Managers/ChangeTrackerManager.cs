/*
 * Keeps the player's content changeset stamp in step with the server by running a schedule
 * download and a required-file download for each new stamp. SyncFile starts both agents and raises
 * two busy flags; each agent's completion callback clears its flag and records the stamp it
 * fetched. CurrentVersionStamp moves to a stamp only after both callbacks have reported that same
 * stamp. After each callback the public read-write state is written to disk as XML. The static
 * _locker guards SyncFile, the XML write and the stamp update.
 */
using System;
using Teldetia.Client.LogManger;
using Teldetia.Client.Agents;
using System.Xml.Serialization;
using System.IO;
using System.Timers;
namespace Teldetia.Client.Managers
{
    public  class ChangeTrackerManager
    {
        /// <summary>
        /// Static, so every instance shares this one lock. SyncFile takes it and so do the writes
        /// made from the callbacks.
        /// </summary>
        public static readonly Object _locker = new Object();
        private ScheduleManager _scheduleManager;
        ScheduleAgent scheduleAgent;
        ReqiredFileAgent requiredAgent;
        /// <summary>
        /// The stamp that both downloads last finished on. IsNewVersionStamp compares incoming
        /// stamps with it.
        /// </summary>
        private string _currentVersionStamp;
        private string _newVersionStamp;
        private string _schedulelocation;

        /// <summary>
        /// The last stamp each agent reported as downloaded. Both start empty, so the first
        /// callback to succeed cannot match until the other side has also reported.
        /// </summary>
        public string ScheduleVersionStamp = "";
        public string RequiredFileVersionStamp = "";
        /// <summary>
        /// True from SyncFile until the matching callback runs. The flag is private, so it is not
        /// saved with the XML.
        /// </summary>
        private bool ScheduleProcessing = false;
        private bool RequiredFileProcessing = false;

        public string CurrentVersionStamp
        {
            get
            {
                return _currentVersionStamp;
            }
            set
            {
                _currentVersionStamp = value;
            }
        }
       
        
        public string NewVersionStamp
        {
            get
            {
                return _newVersionStamp;
            }
            set { _newVersionStamp = value; ; }
        }

        public string ScheduleLocation
        {
            get
            {
                return _schedulelocation;
            }
            set { _schedulelocation = value; ; }
        }
       
        private ILogger logger = new Logger(typeof(ChangeTrackerManager));
        public ChangeTrackerManager()
        {       
           
        }
        /// <summary>
        /// Set-only, so XmlSerializer does not write it. SyncFile hands it to each new
        /// ScheduleAgent.
        /// </summary>
        public ScheduleManager CurrentScheduleManager
        {
            set
            {
                _scheduleManager = value;
            }
        }

        private RequiredFileManager _requiredFileManager;
        public RequiredFileManager _RequiredFileManager
        {
            get
            {
                return _requiredFileManager;
            }

            set { _requiredFileManager = value; ; }
        }

        private bool IsChangeTrackerManagerIdle()
        {
            return (ScheduleProcessing || RequiredFileProcessing) ? false : true;       
        }

        /// <summary>
        /// True only when no download is running and the stamp differs. Example: with current stamp
        /// "A", a call with "B" returns false while the schedule download is still running, so that
        /// SyncFile call does nothing.
        /// </summary>
        private bool IsNewVersionStamp(string VersionStamp)
        {
            return (IsChangeTrackerManagerIdle() && CurrentVersionStamp != VersionStamp) ? true : false;
        }

        public void SyncFile(bool force, string versionStamp, string token, string hardwareKey, string authCode)
        {
            lock (_locker)
            {
                // force skips both the idle check and the stamp check, so a forced call starts new
                // agents and replaces the agent fields even while earlier downloads are running.
                if ( force || IsNewVersionStamp(versionStamp))
                {
                    logger.LogInfoMessage("Player Changeset Version Changed, initilizing required file and schedules");
                // Both flags are raised before either agent starts, so any later non-forced call
                // sees the manager as busy.
                ScheduleProcessing = true;
                RequiredFileProcessing = true;

                scheduleAgent = new ScheduleAgent(ScheduleLocation, token);
                scheduleAgent.CurrentScheduleManager = _scheduleManager;
                scheduleAgent.ScheduleVersionStamp = versionStamp;
                scheduleAgent.onSheduleDownload += new ScheduleAgent.OnScheduleDownload(OnNewScheduleDownloadCompleted);
                scheduleAgent.GetAllSchedule(hardwareKey, authCode);

                requiredAgent = new ReqiredFileAgent(_RequiredFileManager, token);   
                requiredAgent.onFileDownload +=new ReqiredFileAgent.OnFileDownload(OnRequiredFileDownloadCompleted);
                requiredAgent.RequiredFileVersionStamp = versionStamp;
                requiredAgent.GetAllRequiredFile(hardwareKey, authCode);
                }
            }
        }

        /// <summary>
        /// Clears the flag even when the download fails. The stamp is committed only if the
        /// required-file side already holds the same stamp. Example: SyncFile runs with "B", and
        /// the schedule finishes first with "B" while RequiredFileVersionStamp is still "A", so
        /// nothing is committed. When the required files then finish with "B", that callback
        /// commits it.
        /// </summary>
        private void OnNewScheduleDownloadCompleted(string scheduleVersionStamp, bool isDownloaded)
        {
            ScheduleProcessing = false;
            if (isDownloaded)
            {
                logger.LogInfoMessage("Downloaded new schedule changeset version");
                ScheduleVersionStamp = scheduleVersionStamp;
                if (RequiredFileVersionStamp.Equals(scheduleVersionStamp))
                    updateVersionStamp(scheduleVersionStamp);               
            }
            // Unsubscribing with a fresh delegate works because delegates compare equal when their
            // target and method match.
            scheduleAgent.onSheduleDownload -= new ScheduleAgent.OnScheduleDownload(OnNewScheduleDownloadCompleted);
            scheduleAgent = null;
            // The state is saved after every completion, whether or not it succeeded.
            WriteChangeTrackerManager();        
        }

        /// <summary>
        /// Mirror of the schedule callback. Whichever of the two finishes second with the same
        /// stamp commits it.
        /// </summary>
        private void OnRequiredFileDownloadCompleted(string requiredFileVersionStamp, bool isDownloaded)
        {
            RequiredFileProcessing = false;
            if (isDownloaded)
            {
                logger.LogInfoMessage("Downloaded new requiredfile changeset version");
                RequiredFileVersionStamp = requiredFileVersionStamp;
                if (ScheduleVersionStamp.Equals(requiredFileVersionStamp))
                    updateVersionStamp(requiredFileVersionStamp);
             
            }
            requiredAgent.onFileDownload -= new ReqiredFileAgent.OnFileDownload(OnRequiredFileDownloadCompleted);
            requiredAgent = null;
            WriteChangeTrackerManager();
        }

        /// <summary>
        /// This object is saved as XML to the TeldeTia folder under application data; only public
        /// read-write members such as the stamps are written.
        /// </summary>
        public void WriteChangeTrackerManager()
        {
            // Monitor locks are re-entrant, so a thread that already holds _locker can call this.
            lock (_locker)
            {
                try
                {
                    // StreamWriter creates or overwrites the file. A missing TeldeTia folder or
                    // any serialization error is only logged.
                    using (StreamWriter writer = new StreamWriter
                    (System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\" + Properties.Settings.Default.ChangeTrackerManager))
                    {
                        var serializer = new XmlSerializer(typeof(ChangeTrackerManager));
                        serializer.Serialize(writer, this);
                    } logger.LogInfoMessage("ChangeTrackerManager - Write to File");
                }
                catch (Exception ex)
                {
                    logger.LogException(
                    "ChangeTrackerManager - unable write changetracker manger to file ", ex);
                }
            }
        }

        /// <summary>
        /// Called only after both downloads report the same stamp. Nothing else in this class moves
        /// CurrentVersionStamp.
        /// </summary>
        public void updateVersionStamp(string version)
        {
            lock (_locker)
            {
                CurrentVersionStamp = version;
                logger.LogInfoMessage("Changetraker CurrentVersionStamp updated");
            }
        }

    }
}
