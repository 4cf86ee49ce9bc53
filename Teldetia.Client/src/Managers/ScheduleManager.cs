using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Teldetia.Client.LogManger;

namespace Teldetia.Client.Managers
{
    /// <summary>
    /// Reads the schedule (a JSON list of LayoutSchedule) and decides what plays now: the entries
    /// whose window holds the present time and whose layout is valid, those of the highest priority
    /// taking turns; with none, the default entries; with none of those, "0.xlf". An entry that
    /// turns the player off, within its window, comes before all others.
    /// </summary>
    public class ScheduleManager
    {
        private static readonly object _locker = new object();
        private readonly string _scheduleLocation;
        private readonly RequiredFileManager _requiredFileManager;
        private List<LayoutSchedule> _layouts = new List<LayoutSchedule>();
        private int _current;
        private ILogger logger = new Logger(typeof(ScheduleManager));

        public ScheduleManager(string scheduleLocation, RequiredFileManager requiredFileManager)
        {
            _scheduleLocation = scheduleLocation;
            _requiredFileManager = requiredFileManager;
        }

        /// <summary>
        /// Set when a new schedule was written, so that the next check starts it afresh.
        /// </summary>
        public bool RefreshSchedule { get; set; }

        /// <summary>
        /// The schedule's text, "" while there is no schedule file.
        /// </summary>
        public static string GetScheduleJsonString(string location)
        {
            lock (_locker)
            {
                return File.Exists(location) ? File.ReadAllText(location) : "";
            }
        }

        public static void WriteScheduleJsonToDisk(string location, string json)
        {
            lock (_locker)
            {
                File.WriteAllText(location, json);
            }
        }

        /// <summary>
        /// The entry to show now; with nothing to play, an entry of layout "0.xlf".
        /// </summary>
        public LayoutSchedule CurrentLayout
        {
            get
            {
                lock (_locker)
                {
                    return _layouts.Count > 0 ? _layouts[_current] : new LayoutSchedule();
                }
            }
        }

        /// <summary>
        /// Works out again what plays now. True when that changed, or RefreshSchedule was set: the
        /// first entry of the new set is then current.
        /// </summary>
        public bool CheckSchedule()
        {
            lock (_locker)
            {
                List<LayoutSchedule> playing = LayoutsPlayingNow();
                bool changed = RefreshSchedule || !playing.Select(l => l.ScheduleID + "/" + l.PlaylistID)
                    .SequenceEqual(_layouts.Select(l => l.ScheduleID + "/" + l.PlaylistID));
                if (changed)
                {
                    _layouts = playing;
                    _current = 0;
                    RefreshSchedule = false;
                }
                return changed;
            }
        }

        /// <summary>
        /// Moves to the next entry of what plays now, or to the first of a set that has changed.
        /// </summary>
        public LayoutSchedule NextLayout()
        {
            lock (_locker)
            {
                if (!CheckSchedule() && _layouts.Count > 0)
                    _current = (_current + 1) % _layouts.Count;
                return CurrentLayout;
            }
        }

        private List<LayoutSchedule> LayoutsPlayingNow()
        {
            List<LayoutSchedule> schedule = new List<LayoutSchedule>();
            try
            {
                string json = GetScheduleJsonString(_scheduleLocation);
                if (json != "")
                    schedule = JsonConvert.DeserializeObject<List<LayoutSchedule>>(json) ?? schedule;
            }
            catch (Exception ex)
            {
                logger.LogException("ScheduleManager - unable to read the schedule", ex);
            }

            DateTime now = DateTime.Now;
            List<LayoutSchedule> inWindow = schedule.Where(s => IsInWindow(s, now)).ToList();
            List<LayoutSchedule> playerOff = inWindow.Where(s => s.IsPlayerOnoff).Take(1).ToList();
            if (playerOff.Count > 0)
                return playerOff;

            List<LayoutSchedule> valid = inWindow.Where(IsValid).ToList();
            if (valid.Count > 0)
            {
                int priority = valid.Max(s => s.Schedulepriority);
                return valid.Where(s => s.Schedulepriority == priority).ToList();
            }
            return schedule.Where(s => s.IsDefault && IsValid(s)).ToList();
        }

        private static bool IsInWindow(LayoutSchedule schedule, DateTime now)
        {
            try
            {
                return schedule._StartDateTime <= now && now <= schedule._EndDateTime;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool IsValid(LayoutSchedule schedule)
        {
            try
            {
                return _requiredFileManager.IsValidLayout(schedule.LayoutPath);
            }
            catch (Exception ex)
            {
                logger.LogException("ScheduleManager - unable to check layout " + schedule.LayoutPath, ex);
                return false;
            }
        }
    }
}
