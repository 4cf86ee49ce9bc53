/*
 * Polls the server for new data in a loop, with at most one pass every ten seconds. When a reply's
 * Result is non-blank and not "0", it hands Result, the Force flag and the current credentials to
 * ChangeTrackerManager.SyncFile. Each pass builds a fresh ChangeTrackService, blocks on its task
 * and stores the returned token through UpdateToken, so the next pass uses it. IsNewDataAvailable
 * runs until Stop sets the stop flag and signals the event, which ends the wait early.
 */
using System;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;
using Teldetia.Client.Server;
using System.Threading;

namespace Teldetia.Client.Agents
{
    public class ChangeTrackerAgent
    {
        public ChangeTrackerManager _ChangeTrackerManager { get; set; }
        public TeldeTiaSettings _teldeTiaSettings { get; set; }
        public ClientInfo _clientInfo { get; set; }

        private ChangeTrackService service;
        private ILogger logger = new Logger(typeof(ChangeTrackerAgent));
        /// <summary>
        /// Checked at the top of each pass, so after Stop the loop finishes its current pass and
        /// then exits.
        /// </summary>
        private bool _forceStop = false;

        /// <summary>
        /// Reset at the start of each pass and waited on after it. Stop sets it, so the wait
        /// returns at once instead of after 10000 ms.
        /// </summary>
        private ManualResetEvent _manualReset = new ManualResetEvent(false); 
        /// <summary>
        /// Static, so passes from every agent instance run one at a time.
        /// </summary>
        public static object _locker= new object();
        public ChangeTrackerAgent(ChangeTrackerManager changeTrackerManager, TeldeTiaSettings teldeTiaSettings)
        {

            _ChangeTrackerManager = changeTrackerManager;
            _teldeTiaSettings = teldeTiaSettings;
        }
        public void IsNewDataAvailable()
        {
            ChangeTrackServiceResult result;
            
            while (!_forceStop)
            {
                lock (_locker)
                {
                    try
                    {
                        _manualReset.Reset();
                        service = new ChangeTrackService();
                        // The constructor does not set _clientInfo, so it must be assigned before
                        // this method starts. It is also used after the try block.
                        service._clientInfo = _clientInfo;

                        // .Result blocks this thread until the call completes. If the call fails,
                        // the exception lands in the catch and the loop goes on to its next pass.
                        result = service.IsNewDataAvailable(_teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode, _teldeTiaSettings.token, _teldeTiaSettings.userName, _teldeTiaSettings.password).Result;
                        // The token is stored before Result is checked, so it is kept even when
                        // there is no new data.
                        _teldeTiaSettings.UpdateToken(result.Token);

                        if (!string.IsNullOrWhiteSpace(result.Result) && result.Result != "0")
                            _ChangeTrackerManager.SyncFile(result.Force, result.Result, _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode);
                    }
                    catch (Exception ex)
                    {
                        logger.LogException("ChangeTrackerAgent - unable to check for new data", ex);
                    }

                    service = null;
                }
                _clientInfo.UpdateStatusMarkerFile();
                // Waits up to ten seconds, or less if Stop signals the event.
                _manualReset.WaitOne(10000);
            }
        }

        public void Stop()
        {
            _forceStop = true;
            _manualReset.Set();
        }
    }
}
