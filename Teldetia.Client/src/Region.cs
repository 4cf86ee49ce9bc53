/*
 * Shows the items of a region's content list one after another inside a Canvas. Setting
 * regionOptions sizes and places the control, copies the list and starts the first item. Each
 * media reports the end of its duration to media_DurationElapsedEvent, which marks expiry, may
 * raise the region's event and starts the next item, wrapping round the list. StopMedia unhooks,
 * clears and drops the current media and hands that item's stat to the StatLog. CreateMedia turns
 * one RegionContent into a BaseMedia; when it throws, StartNextItem falls back to a plain
 * 10-second BaseMedia.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;
using Teldetia.Client.Media;
using Teldetia.Client.Models;

namespace Teldetia.Client
{
    /// <summary>
    /// One region of a layout on the layout canvas. It shows the items of its RegionContent in turn,
    /// each for its duration, and records a stat for each. Once every item has played the region
    /// has expired and raises DurationElapsedEvent at the end of each further item; it goes on
    /// playing until the layout has expired or it is taken off its canvas, then starts no new item.
    /// </summary>
    public class Region : UserControl
    {
        public delegate void DurationElapsedDelegate();
        /// <summary>
        /// Raised from media_DurationElapsedEvent before the next item starts, for each item end
        /// once _hasExpired is set; a handler that calls setLayoutExpired therefore ends the
        /// rotation after this item.
        /// </summary>
        public event DurationElapsedDelegate DurationElapsedEvent;

        private RequiredFileManager _requiredFileManager;
        private TeldeTiaSettings _appSettings;
        private StatLog _statLog;
        private RegionOptions _options;
        private List<RegionContent> _contents = new List<RegionContent>();
        /// <summary>
        /// Index of the item on show; starting at -1 makes the first StartNextItem land on 0, since
        /// (-1 + 1) % count is 0.
        /// </summary>
        private int _currentItem = -1;
        /// <summary>
        /// _media and _stat are set together in StartNextItem and cleared together in StopMedia,
        /// which records _stat when it stops the item.
        /// </summary>
        private BaseMedia _media;
        private Stat _stat;
        /// <summary>
        /// Set when the item at the last index ends and never cleared, so from then on every item
        /// end raises DurationElapsedEvent.
        /// </summary>
        private bool _hasExpired = false;
        private bool _layoutExpired = false;
        private ILogger logger = new Logger(typeof(Region));

        /// <summary>
        /// The ref parameters are only read: the region keeps the objects passed and never assigns
        /// back to the caller's variables.
        /// </summary>
        public Region(ref RequiredFileManager requiredFileManager, ref TeldeTiaSettings appSettings, ref StatLog statLog)
        {
            _requiredFileManager = requiredFileManager;
            _appSettings = appSettings;
            _statLog = statLog;
            // Taking the region out of the visual tree stops the item on show, records its stat
            // and blocks any further item.
            Unloaded += (sender, e) => Clear();
        }

        /// <summary>
        /// Setting the options sizes and places the region and starts its first item.
        /// </summary>
        public RegionOptions regionOptions
        {
            get { return _options; }
            set
            {
                _options = value;
                // value must not be null; the size and canvas position come straight from it.
                Width = value.width;
                Height = value.height;
                Canvas.SetLeft(this, value.left);
                Canvas.SetTop(this, value.top);
                // ToList takes a copy, and a null list becomes an empty one, so StartNextItem then
                // shows nothing instead of failing.
                _contents = value.RegionContent == null ? new List<RegionContent>() : value.RegionContent.ToList();
                // Setting the options again stops the current item but keeps _currentItem, so the
                // index carries on modulo the new count: from index 2 with a new list of 2 items
                // it moves to (2 + 1) % 2 = 1.
                StartNextItem();
            }
        }

        public bool hasExpired()
        {
            return _hasExpired;
        }

        /// <summary>
        /// Unlike Clear, this lets the current item play to the end of its duration; the
        /// StartNextItem that follows then stops it and starts nothing.
        /// </summary>
        public void setLayoutExpired()
        {
            _layoutExpired = true;
        }

        public void Clear()
        {
            // The flag makes any later StartNextItem, such as one from setting regionOptions
            // again, start nothing.
            _layoutExpired = true;
            StopMedia();
        }

        private void StartNextItem()
        {
            // The previous item is stopped and its stat recorded even when no new item will start.
            StopMedia();
            if (_layoutExpired || _contents.Count == 0)
                return;
            // Wraps round the list: with 3 items the indexes run 0, 1, 2, 0, 1 and so on.
            _currentItem = (_currentItem + 1) % _contents.Count;
            try
            {
                _media = CreateMedia(_contents[_currentItem]);
            }
            catch (Exception ex)
            {
                logger.LogException("Region - unable to create the media of item " + _currentItem, ex);
                // An item whose media cannot be built is replaced by a plain BaseMedia of the
                // region's size lasting 10 seconds, so the rotation goes on and a stat is still
                // recorded.
                _media = new BaseMedia(_options.width, _options.height, _options.top, _options.left) { Duration = 10 };
            }
            _media.DurationElapsedEvent += media_DurationElapsedEvent;
            Content = _media;
            // PlaylistID holds the layout id; FromDate marks the start, and StopMedia sets TodDate
            // when the item ends.
            _stat = new Stat { StatType = StatType.Media, ScheduleID = _options.scheduleId, PlaylistID = _options.layoutId, FromDate = DateTime.Now };
            _media.RenderMedia();
        }

        private void StopMedia()
        {
            if (_media == null)
                return;
            // Unhooking first means the stopped media can no longer advance the rotation, whatever
            // it raises afterwards.
            _media.DurationElapsedEvent -= media_DurationElapsedEvent;
            _media.clear();
            _media = null;
            Content = null;
            _stat.TodDate = DateTime.Now;
            _statLog.RecordStat(_stat);
            _stat = null;
        }

        private void media_DurationElapsedEvent()
        {
            // The region expires when the item at the last index ends: after the third of 3 items,
            // or after the first run of a single item.
            if (_currentItem == _contents.Count - 1)
                _hasExpired = true;
            if (_hasExpired)
                DurationElapsedEvent?.Invoke();
            StartNextItem();
        }

        private BaseMedia CreateMedia(RegionContent item)
        {
            RegionOptions option = _options;
            BaseMedia media;
            double duration = 0;
            // Style fields apply to any TextStyleContent, whichever case below builds the media,
            // and its duration is kept unless the data-list case sets its own.
            if (item is TextStyleContent style)
            {
                option.font_size = style.Fsize;
                option.font_family = Helper.GetFontName(style.FontType);
                option.font_color = style.Fcolor;
                option.Fstyle = style.Fstyle;
                option.Lstyle = style.Lstyle;
                duration = style.duration;
            }

            switch (item)
            {
                case ContentListRegionContent content:
                    // URL content is passed as it is; other content is looked up by file name
                    // alone in the library folder, so a Path of "media/pic.png" becomes
                    // LibraryPath + "\pic.png".
                    option.uri = content.contenttype == ContentTypes.Url
                        ? content.Path
                        : Properties.Settings.Default.LibraryPath + "\\" + Path.GetFileName(content.Path);
                    // option.text receives the raw Path for every content type.
                    option.text = content.Path;
                    switch (content.contenttype)
                    {
                        case ContentTypes.Image:
                            media = new Media.Image(option, _requiredFileManager);
                            break;
                        case ContentTypes.Video:
                            media = new VideoMplayer(option, _requiredFileManager);
                            break;
                        case ContentTypes.Url:
                            media = new Web(option);
                            break;
                        case ContentTypes.TextScroll:
                            media = new TextScroll(option);
                            break;
                        default:
                            throw new NotSupportedException("Unknown content type " + content.contenttype);
                    }
                    break;
                case TextRegionDTO text:
                    option.text = text.Text;
                    media = new Text(option);
                    break;
                case DateRegionDTO date:
                    option.format = date.format;
                    media = new Date(option);
                    break;
                case TimeRegionDTO time:
                    option.format = time.format;
                    media = new Time(option);
                    break;
                case DataGridRegionDTO grid:
                    option.datasetid = grid.dataSetID;
                    option.line = grid.DnoOfLine;
                    option.Pdurtion = (int)grid.DpagingDuration;
                    option.RowHeight = grid.DLineHeight;
                    // Column keys get an "A" prefix, so key 3 becomes "A3"; null columns give an
                    // empty map, and two columns with the same key make ToDictionary throw, which
                    // StartNextItem turns into the 10-second fallback item.
                    option.columns = (grid.columns ?? new List<Models.DataGridColumn>()).ToDictionary(c => "A" + c.key, c => c.name);
                    media = new Media.DataGrid(option);
                    break;
                case DataListRegionDTO list:
                    // Only this case and TextStyleContent set a duration; other items, and any
                    // duration of zero or less, get 10 seconds.
                    duration = list.duration;
                    option.datasetid = list.dataSetID;
                    option.text = list.Text;
                    option.line = list.DLnoOfLists;
                    option.Pdurtion = (int)list.DLtemplateDuration;
                    option.listitems = list.columns ?? new List<DataListRegionColumn>();
                    option.orientation = list.DLorientation;
                    option.ListHeight = list.DLHeight;
                    option.ListWidth = list.DLwidth;
                    option.DataListUpdateInterval = list.UpdateInterval;
                    // DLorientation 1 and 2 lay the items out across or down; 3 scrolls them as one strip.
                    if (list.type == DataSourceType.Rss)
                        media = list.DLorientation == 3 ? (BaseMedia)new RssScroll(option, _appSettings) : new DataListRss(option, _appSettings);
                    else
                        media = list.DLorientation == 3 ? (BaseMedia)new DataScroll(option, _appSettings) : new Media.DataList(option, _appSettings);
                    break;
                default:
                    // StartNextItem catches this and shows the fallback item.
                    throw new NotSupportedException("Unknown region content " + item.GetType().Name);
            }
            // An item without a duration stays 10 seconds.
            media.Duration = duration > 0 ? duration : 10;
            return media;
        }
    }
}
