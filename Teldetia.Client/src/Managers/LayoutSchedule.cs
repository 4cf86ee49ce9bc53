/*
 * Holds one schedule entry as plain settable properties. The start and end moments are stored as
 * text and parsed each time the matching underscore-prefixed DateTime property is read. The layout
 * file name is built from the playlist id rather than stored. Nothing here validates or links the
 * values, so callers must set the text fields before reading the parsed ones.
 */
using System;

namespace Teldetia.Client.Managers
{
    public class LayoutSchedule
    {
        private int _ScheduleID;
        private string _StartTime;
        private string _EndTime;
        private string _StartDateTimeText;
        private string _EndDateTimeText;
        private int _PlaylistID;
        private bool _IsPlaylistPublished;
        private bool _IsDefault;
        private int _Schedulepriority;
        private bool _IsPlayerOnoff;

        public int ScheduleID {
            get { return _ScheduleID; }
            set { _ScheduleID = value; }
        }

        public string StartTime {
            get { return _StartTime; }
            set { _StartTime = value; }
        }

        public string EndTime {
            get { return _EndTime; }
            set { _EndTime = value; }
        }

        public string StartDateTime {
            get { return _StartDateTimeText; }
            set { _StartDateTimeText = value; }
        }
        /// <summary>
        /// Parses with the current culture, since the provider is null, and keeps only the clock
        /// time: an offset such as +02:00 is dropped, not converted. Null text throws
        /// ArgumentNullException and unparsable text throws FormatException.
        /// </summary>
        public DateTime _StartDateTime {
            get { return DateTimeOffset.Parse(StartDateTime, null).DateTime; }
        }

        public string EndDateTime {
            get { return _EndDateTimeText; }
            set { _EndDateTimeText = value; }
        }
        /// <summary>
        /// Parses the same way as _StartDateTime, so both ends of a schedule compare on their
        /// stated clock times.
        /// </summary>
        public DateTime _EndDateTime
        {
            get { return DateTimeOffset.Parse(EndDateTime, null).DateTime; }
        }

        public int PlaylistID {
            get { return _PlaylistID; }
            set { _PlaylistID = value; }
        }
        /// <summary>
        /// PlaylistID 42 gives "42.xlf", and an unset id gives "0.xlf".
        /// </summary>
        public string LayoutPath
        {
            get
            {
                return string.Format("{0}.xlf", PlaylistID);
            }
        }
        public bool IsPlaylistPublished
        {
            get { return _IsPlaylistPublished; }
            set { _IsPlaylistPublished = value; }
        }

        public bool IsDefault {
            get { return _IsDefault; }
            set { _IsDefault = value; }
        }

        public int Schedulepriority {
            get { return _Schedulepriority; }
            set { _Schedulepriority = value; }
        }

        public bool IsPlayerOnoff {
            get { return _IsPlayerOnoff; }
            set { _IsPlayerOnoff = value; }
        }
    }
}
