using System;

namespace Teldetia.Client.LogManger
{
    public enum StatType
    {
        Layout = 1,
        Media
    }

    /// <summary>
    /// One playback record: what played (a layout, or an item of a region) from FromDate to TodDate.
    /// </summary>
    public class Stat
    {
        public StatType StatType { get; set; }
        public int ScheduleID { get; set; }
        public int PlaylistID { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime TodDate { get; set; }
    }
}
