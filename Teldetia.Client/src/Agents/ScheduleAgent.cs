/*
 * Checks the server for a new schedule, saves it to disk when it has changed, and reports the
 * outcome to subscribers. GetAllSchedule fetches the schedule text with the stored token and
 * compares an MD5 of it with an MD5 of the copy already saved at ScheduleLocation. Only a change
 * causes a disk write and sets RefreshSchedule on the manager. Every call then raises
 * onSheduleDownload with the version stamp and whether any text arrived.
 */
using System;
using System.Threading;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;
using Teldetia.Client.Server;

namespace Teldetia.Client.Agents
{
    public class ScheduleAgent
    {
        #region Variables and constructor
        #region Logger
        private readonly ILogger logger = new Logger(typeof(ScheduleAgent));
        #endregion
        /// <summary>
        /// Set only through CurrentScheduleManager and read only when a changed schedule arrives,
        /// so it must be assigned before a download can bring new contents.
        /// </summary>
        private ScheduleManager _scheduleManager;
        private readonly string _token;

        public ScheduleAgent(string scheduleLocation, string token)
        {
            ScheduleLocation = scheduleLocation;
            _token = token;
        }
        #endregion


        #region Public Properties
        public ScheduleManager CurrentScheduleManager
        {
            set
            {
                _scheduleManager = value;
            }
        }

        public string ScheduleVersionStamp
        {
            get;
            set;
        }

        public string ScheduleLocation
        {
            get;
            set;
        }
        #endregion


        public event OnScheduleDownload onSheduleDownload;

        /// <summary>
        /// isDownloded is true whenever the server returned non-blank text, even if that text
        /// matched the saved schedule.
        /// </summary>
        public delegate void OnScheduleDownload(string scheduleVersionStamp, bool isDownloded);

        public void GetAllSchedule(string hardwareKey, string authCode)
        {
            
            logger.LogInfoMessage("ScheduleAgent - Run--Thread Started");
            bool isDownloaded;
            var scheduleService = new ScheduleService();
            string responseString;
            try
            {
                // Result blocks the calling thread until the request finishes, and a faulted
                // request surfaces here as an exception for the catch below.
                responseString = scheduleService.GetSchedule(hardwareKey, authCode, _token).Result;
            }
            catch (Exception ex)
            {
                // A call that fails (no connection, a timeout) counts as a failed download below.
                logger.LogException("Schedule Agent - Run-Unable to get the schedule", ex);
                responseString = "";
            }
            if (!String.IsNullOrWhiteSpace(responseString))
            {
                isDownloaded = true;
                // Both sides are hashed with the string overload, so both use the same lowercase
                // format and identical text gives equal strings.
                var newFileMd5 = Hashes.MD5(responseString);
                var previousFileMd5 = Hashes.MD5(ScheduleManager.GetScheduleJsonString(ScheduleLocation));
                if (previousFileMd5 != newFileMd5)
                {
                    logger.LogInfoMessage("Schedule Agent - Run-Received new schedule");
                    ScheduleManager.WriteScheduleJsonToDisk(ScheduleLocation, responseString);
                    _scheduleManager.RefreshSchedule = true;
                }
            }
            else
            {
                isDownloaded = false;
            }

            // Raised on every call, success or failure, and invoked directly, so a handler must be
            // attached before GetAllSchedule runs.
            onSheduleDownload(ScheduleVersionStamp, isDownloaded);
        }
    }
}
