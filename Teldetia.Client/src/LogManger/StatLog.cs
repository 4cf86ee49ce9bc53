using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Teldetia.Client.Server;

namespace Teldetia.Client.LogManger
{
    /// <summary>
    /// Keeps the stats recorded by the player until the server has taken them. Every StatLog works
    /// on the player's one queue, so the stats that the window and its regions record are sent by
    /// the AppWorker's StatLog. Flush writes what is pending to disk; the next start reads it back.
    /// </summary>
    public class StatLog
    {
        private static readonly object _locker = new object();
        private static List<Stat> _pending;
        private ILogger logger = new Logger(typeof(StatLog));

        private static string StatFile
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TeldeTia\StatLog.json"; }
        }

        public StatLog()
        {
            lock (_locker)
            {
                if (_pending != null)
                    return;
                _pending = new List<Stat>();
                try
                {
                    if (File.Exists(StatFile))
                    {
                        _pending.AddRange(JsonConvert.DeserializeObject<List<Stat>>(File.ReadAllText(StatFile)) ?? new List<Stat>());
                        File.Delete(StatFile);
                    }
                }
                catch (Exception ex)
                {
                    logger.LogException("StatLog - unable to read the saved stats", ex);
                }
            }
        }

        public void RecordStat(Stat stat)
        {
            lock (_locker)
            {
                _pending.Add(stat);
            }
        }

        /// <summary>
        /// Sends the pending stats through StatusService. Those the server took leave the queue; on
        /// a refusal or an error they all stay for the next send.
        /// </summary>
        public bool SendStats(string token, string hardwareKey, string authCode)
        {
            List<Stat> stats;
            lock (_locker)
            {
                if (_pending.Count == 0)
                    return true;
                stats = _pending.ToList();
            }
            bool sent = false;
            try
            {
                sent = new StatusService().RecordStatus(stats, token, hardwareKey, authCode);
            }
            catch (Exception ex)
            {
                logger.LogException("StatLog - unable to send stats", ex);
            }
            if (sent)
            {
                lock (_locker)
                {
                    _pending.RemoveRange(0, stats.Count);
                }
            }
            return sent;
        }

        public void Flush()
        {
            lock (_locker)
            {
                try
                {
                    File.WriteAllText(StatFile, JsonConvert.SerializeObject(_pending));
                }
                catch (Exception ex)
                {
                    logger.LogException("StatLog - unable to write the stats to disk", ex);
                }
            }
        }
    }
}
