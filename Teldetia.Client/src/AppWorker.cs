/*
 * Ties the player's managers together and drives them from background timers. InitializeComponents
 * hands the same schedule and required-file managers to the change tracker, starts the tracker
 * thread, shows the first layout, and then starts three timers. Each timer passes its own gate
 * object to RunTimer, so a slow round of one task skips only that task's later rounds. Handlers
 * should be attached to ScheduleChangeEvent before InitializeComponents runs, or the first layout
 * is shown to no one. NextLayout must also wait until then. Stop is safe to call at any point.
 */
using System;
using System.Threading;
using Teldetia.Client.Agents;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;

namespace Teldetia.Client
{
    /// <summary>
    /// Runs the player's work behind the window: the change tracker polling the server on its own
    /// thread, the downloads of the required files, the schedule, which tells the window through
    /// ScheduleChangeEvent what to show, and the sending of the stats.
    /// </summary>
    public class AppWorker
    {
        /// <summary>
        /// In ShowLayout, the last argument is the entry's IsPlayerOnoff flag.
        /// </summary>
        public delegate void ScheduleChangeDelegate(string layoutPath, int scheduleId, int layoutId, bool IsSystemLayout = false);
        public event ScheduleChangeDelegate ScheduleChangeEvent;

        private ChangeTrackerManager _changeTrackerManager;
        private RequiredFileManager _requiredFileManager;
        private TeldeTiaSettings _appSettings;
        private ClientInfo _clientInfo;

        private ScheduleManager _scheduleManager;
        private ChangeTrackerAgent _changeTrackerAgent;
        private Thread _changeTrackerThread;
        private FileDownloadAgent _fileDownloadAgent;
        private StatLog _statLog = new StatLog();
        private Timer _downloadTimer;
        private Timer _scheduleTimer;
        private Timer _statTimer;
        private ILogger logger = new Logger(typeof(AppWorker));

        /// <summary>
        /// The arguments are copied into fields once. Reassigning the caller's variables later does
        /// not reach this worker, even though they are passed by ref.
        /// </summary>
        public AppWorker(ref ChangeTrackerManager changeTrackerManager, ref RequiredFileManager requiredFileManager, ref TeldeTiaSettings appSettings, ref ClientInfo clientInfo)
        {
            _changeTrackerManager = changeTrackerManager;
            _requiredFileManager = requiredFileManager;
            _appSettings = appSettings;
            _clientInfo = clientInfo;
        }

        public void InitializeComponents()
        {
            // The change tracker manager gets these same two instances, so it and this worker
            // share one schedule manager and one required-file manager.
            _scheduleManager = new ScheduleManager(_changeTrackerManager.ScheduleLocation, _requiredFileManager);
            _changeTrackerManager.CurrentScheduleManager = _scheduleManager;
            _changeTrackerManager._RequiredFileManager = _requiredFileManager;

            _changeTrackerAgent = new ChangeTrackerAgent(_changeTrackerManager, _appSettings);
            _changeTrackerAgent._clientInfo = _clientInfo;
            // As a background thread, the tracker does not keep the process alive when the window
            // closes.
            _changeTrackerThread = new Thread(_changeTrackerAgent.IsNewDataAvailable);
            _changeTrackerThread.Name = "ChangeTrackerAgent";
            _changeTrackerThread.IsBackground = true;
            _changeTrackerThread.Start();

            _fileDownloadAgent = new FileDownloadAgent(_requiredFileManager);
            _fileDownloadAgent.onProgress += status => _clientInfo.RequiredFilesStatus = status;
            // The first download round starts at once, then one every 10 s. DownloadPending can
            // block while download slots are taken, and the gate stops those rounds from piling
            // up.
            _downloadTimer = new Timer(o => RunTimer(o, () => _fileDownloadAgent.DownloadPending(_appSettings)), new object(), 0, 10000);

            // The first layout is shown on the calling thread whatever CheckSchedule returns. With
            // no entries, CurrentLayout gives a new LayoutSchedule.
            _scheduleManager.CheckSchedule();
            ShowLayout(_scheduleManager.CurrentLayout);
            _scheduleTimer = new Timer(o => RunTimer(o, () =>
            {
                // The layout is shown again only when the set changed or RefreshSchedule was set.
                // Otherwise the window is left alone every 30 s.
                if (_scheduleManager.CheckSchedule())
                    ShowLayout(_scheduleManager.CurrentLayout);
            }), new object(), 30000, 30000);

            // The send result is ignored. Unsent stats stay in StatLog's queue for the next
            // minute.
            _statTimer = new Timer(o => RunTimer(o, () => _statLog.SendStats(_appSettings.token, _appSettings.HardwareKey, _appSettings.AuthorizationCode)), new object(), 60000, 60000);
        }

        /// <summary>
        /// Shows the next layout of what plays now.
        /// </summary>
        public void NextLayout()
        {
            ShowLayout(_scheduleManager.NextLayout());
        }

        public void Stop()
        {
            // Disposing a Timer does not wait for a callback that is already running, and the
            // tracker thread is not joined.
            if (_changeTrackerAgent != null)
                _changeTrackerAgent.Stop();
            foreach (Timer timer in new[] { _downloadTimer, _scheduleTimer, _statTimer })
            {
                if (timer != null)
                    timer.Dispose();
            }
        }

        /// <summary>
        /// This runs on timer threads as well as the caller's thread, so window handlers must
        /// marshal to their own dispatcher.
        /// </summary>
        private void ShowLayout(LayoutSchedule layout)
        {
            logger.LogInfoMessage("AppWorker - showing " + layout.LayoutPath);
            // PlaylistID is passed as the layoutId argument.
            ScheduleChangeEvent?.Invoke(layout.LayoutPath, layout.ScheduleID, layout.PlaylistID, layout.IsPlayerOnoff);
        }

        /// <summary>
        /// Runs a timer's work unless its previous round (which holds the timer's gate) is still
        /// running; an error is logged and the next round tries again.
        /// </summary>
        private void RunTimer(object gate, Action work)
        {
            // With no timeout, TryEnter returns at once. An overlapping tick is dropped, not
            // queued.
            if (!Monitor.TryEnter(gate))
                return;
            try
            {
                work();
            }
            catch (Exception ex)
            {
                logger.LogException("AppWorker - timer work failed", ex);
            }
            finally
            {
                // This is reached only after a successful TryEnter, because the early return comes
                // before the try.
                Monitor.Exit(gate);
            }
        }
    }
}
