/*
 * Shows an RSS feed as one line of text that scrolls from right to left across the region. The
 * constructor styles the marquee and adds one table column for each configured list column. A
 * dispatcher timer then has DataSetService fetch the feed into a ".rsd" file, named after the
 * dataset id, in the library folder. excelToDataset reads that file as a JSON list of RssItem,
 * copies the properties whose names match a column into rows, joins their values into the marquee
 * text and restarts the scroll animation. RenderMedia first shows whatever file is already on disk
 * and then starts a fetch, while the processing flag keeps fetches from overlapping.
 */
using Teldetia.Client.Managers;
using Teldetia.Client.Models;
using Teldetia.Client.Server;
using Teldetia.Client.ThirdParty;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using Newtonsoft.Json;
using System.Reflection;
using FontStyle = Teldetia.Client.Models.FontStyle;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for rssscroll.xaml
    /// </summary>
    public partial class RssScroll : BaseMedia
    {
        #region Fields

        private string _filePath;
        private int _mediaId;
        private RegionOptions _option;
        public DataSet ds;
        public string rowVers;
        /// <summary>
        /// Holds one string column per configured list column; the column names decide which
        /// RssItem properties are shown, and its rows are rebuilt on every file read.
        /// </summary>
        private DataTable _dt = new DataTable();
        private int imagaColunmn = -1;
        /// <summary>
        /// Set while a fetch is running; dataUpdater_Tick returns at once while it is set.
        /// </summary>
        private bool processing = false;
        int _updateInterval;
        private DispatcherTimer _dataUpdater;
        private DoubleAnimation doubleAnimation = new DoubleAnimation();
        private Storyboard _storyBoard = new Storyboard();
        TeldeTiaSettings _teldeTiaSettings;
        #endregion

        #region Constructor
        public RssScroll(RegionOptions option, TeldeTiaSettings TeldeTiaSettings)
          : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();
            _updateInterval = option.Pdurtion;
            _teldeTiaSettings = TeldeTiaSettings;
            // A duration option below 1 falls back to 5.
            if (_updateInterval < 1)
                _updateInterval = 5;
            Height = option.height;
            Width = option.width;

            canMain.Width = option.width;
            canMain.Height = option.height;
            _filePath = Properties.Settings.Default.LibraryPath + @"\" + _mediaId + ".xml";
            _option = option;
            // init creates the table columns, which have to exist before any file read, because
            // excelToDataset copies only properties that have a matching column.
            init();
            _mediaId = option.datasetid;
            _dataUpdater = new DispatcherTimer();
            // TimeSpan(hours, minutes, seconds) here is 0 hours, 8 minutes and 500 seconds, so a
            // fetch runs every 980 seconds, that is 16 minutes 20 seconds.
            _dataUpdater.Interval = new TimeSpan(0, 8, 500);
            _dataUpdater.Start();
            _dataUpdater.Tick += dataUpdater_Tick;
        }
        #endregion
        #region Data Handler

        /// <summary>
        /// Runs the feed download on a thread-pool task so the dispatcher stays responsive; after
        /// the await, the code resumes on the dispatcher thread, which lets excelToDataset update
        /// the marquee directly. RenderMedia calls this with null arguments for the first fetch.
        /// </summary>
        protected async void dataUpdater_Tick(object sender, EventArgs e)
        {
            // A tick that arrives while the previous download is still awaited is dropped, not
            // queued.
            if (processing) return;
            DataSetService dservice = new DataSetService();
            processing = true;
            var t = Task<bool>.Factory.StartNew(() => dservice.GetRssFeed(_mediaId, Properties.Settings.Default.LibraryPath, _mediaId + ".rsd", _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode));
            try
            {
                await t;
                excelToDataset();
            }
            catch
            {
                // A feed file that can't be read is left as it is; the next tick fetches it again.
            }
            // Reached on success and failure alike, so a failed download never blocks later ticks.
            processing = false;
        }
        #endregion
        /// <summary>
        /// Applies each list column's font settings to the one marquee block, so with several
        /// columns the later ones overwrite earlier styling. A Bold entry leaves an earlier Italic
        /// style in place, and a Normal entry leaves an earlier bold weight. Any failure, such as
        /// an unparseable colour or a duplicate column name, is swallowed for that column only, and
        /// the lines after the failing one are skipped, including the column add.
        /// </summary>
        private void init()
        {

            foreach (DataListRegionColumn option in _option.listitems)
            {
                try
                {
                    switch (option.Fstyle)
                    {
                        case FontStyle.Normal:
                            tbmarquee.FontStyle = System.Windows.FontStyles.Normal;
                            break;

                        case FontStyle.Bold:
                            tbmarquee.FontWeight = FontWeights.Bold;
                            break;

                        case FontStyle.Italic:
                            tbmarquee.FontStyle = System.Windows.FontStyles.Italic;
                            break;

                        case FontStyle.BoldItalic:
                            tbmarquee.FontWeight = FontWeights.Bold;
                            tbmarquee.FontStyle = System.Windows.FontStyles.Italic;
                            break;

                        default:
                            tbmarquee.FontStyle = System.Windows.FontStyles.Normal;
                            tbmarquee.FontWeight = FontWeights.Normal;
                            break;
                    }


                    // Font size is scaled by the region's scale factor, so 20 at 1.5 becomes 30.
                    tbmarquee.FontSize = option.Fsize * _option.scaleFactor;
                    tbmarquee.FontFamily = new System.Windows.Media.FontFamily(Helper.GetFontName(option.FontType));
                    tbmarquee.Foreground = (Brush)(new BrushConverter()).ConvertFromString(option.Fcolor);

                    _dt.Columns.Add(option.name, typeof(String));
                }
                catch
                {
                }
            }

        }

        /// <summary>
        /// Styles the marquee from a single option set and returns a new wrapping block that holds
        /// option.text, underlined when the line style asks for it.
        /// </summary>
        private TextBlock setFontStyle(RegionOptions option)
        {
            switch (option.Fstyle)
            {
                case FontStyle.Normal:
                    tbmarquee.FontStyle = System.Windows.FontStyles.Normal;
                    break;

                case FontStyle.Bold:
                    tbmarquee.FontWeight = FontWeights.Bold;
                    break;

                case FontStyle.Italic:
                    tbmarquee.FontStyle = System.Windows.FontStyles.Italic;
                    break;

                case FontStyle.BoldItalic:
                    tbmarquee.FontWeight = FontWeights.Bold;
                    tbmarquee.FontStyle = System.Windows.FontStyles.Italic;
                    break;

                default:
                    tbmarquee.FontStyle = System.Windows.FontStyles.Normal;
                    tbmarquee.FontWeight = FontWeights.Normal;
                    break;
            }

            TextBlock testText1 = new TextBlock();

            testText1.TextWrapping = System.Windows.TextWrapping.Wrap;

            testText1.Text = option.text;

            switch (option.Lstyle)
            {
                case FontLineStyle.Normal:
                    break;

                case FontLineStyle.Underline:
                    testText1.TextDecorations = TextDecorations.Underline;
                    break;

                default:
                    break;
            }


            return testText1;
        }

        /// <summary>
        /// A previously fetched feed on disk is shown before base rendering; the fetch that follows
        /// replaces it once the download finishes.
        /// </summary>
        public override void RenderMedia()
        {
            excelToDataset();

            base.RenderMedia();

            dataUpdater_Tick(null, null);
        }

        /// <summary>
        /// Measures the string with the marquee's current font family, style, weight, stretch and
        /// size, so the block can be widened to the full text length and the scroll distance covers
        /// all of it.
        /// </summary>
        private Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(tbmarquee.FontFamily,
                             tbmarquee.FontStyle,
                             tbmarquee.FontWeight,
                             tbmarquee.FontStretch),
                tbmarquee.FontSize,
                tbmarquee.Foreground,
                new NumberSubstitution(),
                TextFormattingMode.Ideal);

            return new Size(formattedText.Width, formattedText.Height);
        }



        public void excelToDataset()
        {
            if (File.Exists(Properties.Settings.Default.LibraryPath + @"\" + _mediaId +".rsd"))
            {
                using (StreamReader file = new StreamReader(Properties.Settings.Default.LibraryPath+@"\"+ _mediaId +".rsd"))
                {
                    // Rows are cleared before parsing, so a file holding a null list leaves an
                    // empty table while the marquee keeps its previous text.
                    _dt.Rows.Clear();
                    using (JsonReader reader = new JsonTextReader(file))
                    {
                        var serializer = new JsonSerializer();
                        List<RssItem> myObject = serializer.Deserialize<List<RssItem>>(reader);
                        if (myObject == null) return;
                        string varTest = "";
                        foreach (RssItem item in myObject)
                        {
                            DataRow dr = _dt.NewRow();
                            if (item == null)
                            {
                            }
                            else
                            {
                                // Properties are read by reflection and kept only where a table
                                // column has the same name. Each kept value is prefixed with the
                                // separator, so with a single matching column, items A and B give
                                // "    |   A    |   B".
                                foreach (PropertyInfo info in item.GetType().GetProperties())
                                {
                                    var property_name = info.Name;
                                    if (_dt.Columns.Contains(property_name))
                                    {
                                        varTest += "    |   " + info.GetValue(item);
                                        dr[property_name] = info.GetValue(item);
                                    }
                                }
                                if (dr != null)
                                    _dt.Rows.Add(dr);
                            }
                        }
                        tbmarquee.Text = varTest.ToString();
                        tbmarquee.Width = MeasureString(varTest).Width;
                        // Each pass starts with the block's left edge at the region's right edge
                        // and ends with its right edge at the region's left edge, so the text
                        // enters and leaves fully.
                        doubleAnimation.From = this.Width;
                        doubleAnimation.To = -tbmarquee.Width;
                        doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
                        double Width = this.Width;
                        double Height = 100;
                        // Speed is fixed at 100 units per second over the distance travelled, the
                        // region width plus the text width, for example 1920 plus 2080 gives 40
                        // seconds per pass.
                        double transitionTime = (Math.Abs(Width + tbmarquee.Width)) / Height;
                        doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(transitionTime));
                        Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Canvas.Left)"));
                        // The one animation is added once; on a reload it is changed, and Begin
                        // with the handoff restarts it from the right edge.
                        if (!_storyBoard.Children.Contains(doubleAnimation))
                            _storyBoard.Children.Add(doubleAnimation);
                        _storyBoard.Begin(tbmarquee, true);
                    }
                }

                // Also cleared here, so the flag is released when a read follows a fetch; the
                // null-list return above skips this line.
                processing = false;
            }
        }

        #region Clear stuff
        /// <summary>
        /// Removing the tick handler and stopping the timer before base cleanup ends fetching; the
        /// null check makes a second call, or a call after Unloaded, do nothing here.
        /// </summary>
        public override void clear()
        {
            //---unhook events before dispose
            if (_dataUpdater != null)
            {
                _dataUpdater.Tick -= dataUpdater_Tick;
                _dataUpdater.Stop();
                _dataUpdater = null;
            }
            base.clear();
        }
        #endregion

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same timer teardown as clear, so a region removed from the tree stops fetching even if
        /// clear is not called.
        /// </summary>
        private void BaseMedia_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_dataUpdater != null)
            {
                _dataUpdater.Tick -= dataUpdater_Tick;
                _dataUpdater.Stop();
                _dataUpdater = null;
            }
        }
    }
}
