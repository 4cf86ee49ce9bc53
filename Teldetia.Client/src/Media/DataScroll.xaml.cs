/*
 * Shows a dataset as one line of text that scrolls across the region from right to left. The
 * constructor styles the marquee text, adds a table column for each list item, and starts a timer
 * that asks DataSetService for the dataset's version every 8 seconds. When that version is not "0"
 * and differs from rowVers, the dataset is downloaded into the library folder and excelToDataset
 * rereads it. The reread joins the matching cell values into one string, sizes the text to it and
 * restarts the scroll animation. RenderMedia loads a file already on disk, and clear or unloading
 * stops the timer.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using log4net;
using Newtonsoft.Json;
using System.IO;
using Teldetia.Client.Models;
using Teldetia.Client.Server;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for DataScroll.xaml
    /// </summary>
    public partial class DataScroll : BaseMedia
    {
        private DataTable _dt = new DataTable();
        private string _filePath;
        private int _mediaId;
        private RegionOptions _option;

        private int imagaColunmn = -1;
        /// <summary>
        /// The single animation and storyboard are reused on every reload.
        /// </summary>
        DoubleAnimation doubleAnimation = new DoubleAnimation();
        Storyboard _storyBoard = new Storyboard();
        public DataSet ds;
        /// <summary>
        /// VersionStamp of the last file read. It is compared with the server's version to decide
        /// whether to download.
        /// </summary>
        public string rowVers;
        private bool processing = false;
        private int _updateInterval;
        /// <summary>
        /// Polls for new data. It is set to null once stopped, and the null checks in clear and
        /// BaseMedia_Unloaded rely on that, so a second call does nothing.
        /// </summary>
        private DispatcherTimer _dataUpdater;
        private TeldeTiaSettings _teldeTiaSettings;
        public DataScroll(RegionOptions option, TeldeTiaSettings TeldeTiaSettings)
            : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();
            _updateInterval = option.Pdurtion;
            _teldeTiaSettings = TeldeTiaSettings;
            // Durations below 1 second fall back to 5.
            if (_updateInterval < 1)
                _updateInterval = 5;
            this.Height = option.height;
            this.Width = option.width;
            canMain.Width = option.width;
            canMain.Height = option.height;
            _filePath = Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml";
            _option = option;
            init();
            _mediaId = option.datasetid;
            _dataUpdater = new DispatcherTimer();
            // Fixed 8-second poll, independent of the region's duration.
            _dataUpdater.Interval = new TimeSpan(0, 0, 8);
            _dataUpdater.Start();
            _dataUpdater.Tick += new EventHandler(dataUpdater_Tick);
        }
        /// <summary>
        /// Runs on the UI thread. Both service calls go to the thread pool, and each await resumes
        /// on the UI thread, so excelToDataset can change tbmarquee.
        /// </summary>
        protected async void dataUpdater_Tick(object sender, EventArgs e)
        {
            var dataChecker = new DataSetService();
            // The server's version string for this dataset, requested with the device's token,
            // hardware key and authorization code.
            var datasetVersion = await Task<string>.Factory.StartNew(() => dataChecker.DataSetVersion(_mediaId.ToString(), _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode));

            // "0" is treated as no version available. The processing flag keeps a second download
            // from starting while one is pending. It is cleared once the download and the reload
            // are over, whether or not the file could be read.
            if (datasetVersion != "0" && datasetVersion != rowVers && !processing)
            {
                processing = true;
                try
                {
                    var getFile = await Task<bool>.Factory.StartNew(() => dataChecker.GetDataset(_mediaId, Teldetia.Client.Properties.Settings.Default.LibraryPath, _mediaId + ".xml", _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode));
                    // Runs whatever GetDataset returned, so when no new file arrives the one
                    // already on disk is read again.
                    excelToDataset();
                }
                catch
                {
                    // A dataset file that can't be read is left as it is; a later tick tries again.
                }
                processing = false;
            }
        }
        /// <summary>
        /// Applies each list item's font to tbmarquee and adds a string column named after the
        /// item. All items write to the same text block, so the last item's font settings are the
        /// ones that stay.
        /// </summary>
        private void init()
        {
            foreach (var items in this._option.listitems)
            {
                try
                {
                    // Each item is tried on its own. A bad color or a duplicate name throws, the
                    // item's remaining steps are skipped, and the loop goes on; for example, an
                    // unreadable Fcolor means that item's column is never added.
                    switch (items.Fstyle)
                    {
                        case Teldetia.Client.Models.FontStyle.Normal:
                            tbmarquee.FontStyle = FontStyles.Normal;
                            break;

                        case Teldetia.Client.Models.FontStyle.Bold:
                            tbmarquee.FontWeight = FontWeights.Bold;
                            break;

                        case Teldetia.Client.Models.FontStyle.Italic:
                            tbmarquee.FontStyle = FontStyles.Italic;
                            break;

                        case Teldetia.Client.Models.FontStyle.BoldItalic:
                            tbmarquee.FontWeight = FontWeights.Bold;
                            tbmarquee.FontStyle = FontStyles.Italic;
                            break;

                        default:
                            tbmarquee.FontStyle = FontStyles.Normal;
                            tbmarquee.FontWeight = FontWeights.Normal;
                            break;
                    }
                    // Sizes are scaled by the region factor; for example, Fsize 20 with
                    // scaleFactor 1.5 gives 30.
                    tbmarquee.FontSize = items.Fsize * _option.scaleFactor;
                    tbmarquee.FontFamily = new FontFamily(Helper.GetFontName(items.FontType));
                    tbmarquee.Foreground = (System.Windows.Media.Brush)(new BrushConverter().ConvertFromString(items.Fcolor));
                    // excelToDataset fills only columns named "A" plus a column number, so an item
                    // contributes cells only when its name has that form, such as "A3".
                    _dt.Columns.Add(items.name, typeof(string));
                }
                catch { }
            }
        }
        /// <summary>
        /// Applies the region's style to tbmarquee. It returns a new wrapping TextBlock holding
        /// option.text, underlined when Lstyle is Underline.
        /// </summary>
        private TextBlock setFontStyle(RegionOptions option)
        {
            switch (option.Fstyle)
            {
                case Teldetia.Client.Models.FontStyle.Normal:
                    tbmarquee.FontStyle = FontStyles.Normal;
                    break;

                case Teldetia.Client.Models.FontStyle.Bold:
                    tbmarquee.FontWeight = FontWeights.Bold;
                    break;

                case Teldetia.Client.Models.FontStyle.Italic:
                    tbmarquee.FontStyle = FontStyles.Italic;
                    break;

                case Teldetia.Client.Models.FontStyle.BoldItalic:
                    tbmarquee.FontWeight = FontWeights.Bold;
                    tbmarquee.FontStyle = FontStyles.Italic;
                    break;

                default:
                    tbmarquee.FontStyle = FontStyles.Normal;
                    tbmarquee.FontWeight = FontWeights.Normal;
                    break;
            }
            var tb = new TextBlock();
            tb.TextWrapping = TextWrapping.Wrap;
            tb.Text = option.text;
            switch (option.Lstyle)
            {
                case FontLineStyle.Underline:
                    tb.TextDecorations = TextDecorations.Underline;
                    break;
            }
            return tb;
        }
        /// <summary>
        /// Loads a dataset file already in the library before rendering, so saved data scrolls
        /// without waiting for the first version check.
        /// </summary>
        public override void RenderMedia()
        {
            excelToDataset();
            base.RenderMedia();
        }
        /// <summary>
        /// Measures the string as one unwrapped line in tbmarquee's current font, so the fonts set
        /// by init must already be in place.
        /// </summary>
        private System.Windows.Size MeasureString(string candidate)
        {
            var formattedText = new FormattedText(
                candidate,
                System.Globalization.CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(tbmarquee.FontFamily, tbmarquee.FontStyle, tbmarquee.FontWeight, tbmarquee.FontStretch),
                tbmarquee.FontSize,
                tbmarquee.Foreground,
                new NumberSubstitution(),
                TextFormattingMode.Ideal);

            return new System.Windows.Size(formattedText.Width, formattedText.Height);
        }
        public void excelToDataset()
        {

            // If the file is missing, nothing changes and the current scroll keeps running.
            if (System.IO.File.Exists(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml"))
            {
                using (var reader = new StreamReader(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml"))
                {
                    _dt.Rows.Clear();
                    // Parsed as JSON from the stream, whatever the file's extension.
                    var serializer = new JsonSerializer();
                    DatasetSheetDTO datasetSheet;
                    using (JsonReader jsonReader = new JsonTextReader(reader))
                    {
                        datasetSheet = serializer.Deserialize<DatasetSheetDTO>(jsonReader);
                    }
                    rowVers = datasetSheet.VersionStamp.ToString();
                    // Each kept cell adds the separator before its value, so the text also starts
                    // with one: cells "Tea" and "3.50" give "    |   Tea    |   3.50".
                    string scrollString = "";
                    // Rows are visited in order of the first appearance of each RowNO, and within
                    // a row the cells keep their file order.
                    foreach (var group in datasetSheet.DatasetSheetCells.GroupBy(x => x.RowNO))
                    {
                        var row = _dt.NewRow();
                        foreach (var col in group)
                        {
                            var colStr = "A" + col.ColumnNo;
                            if (_dt.Columns.Contains(colStr))
                            {
                                scrollString += "    |   " + col.value;
                                row[colStr] = col.value;
                            }
                        }
                    }
                    tbmarquee.Text = scrollString.ToString();
                    // The text block is made exactly as wide as the text, and the animation's end
                    // point and its speed both depend on that width.
                    tbmarquee.Width = MeasureString(scrollString).Width;
                    // Starts with the text's left edge at the region's right edge and ends once
                    // its right edge has left the region on the left.
                    doubleAnimation.From = this.Width;
                    doubleAnimation.To = -(tbmarquee.Width);
                    doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;
                    var x = this.Width;
                    var v = 100;
                    // Speed is 100 pixels per second over the distance travelled, the region width
                    // plus the text width. For example, 1920 + 880 = 2800 px gives 28 s.
                    var time = Math.Abs(x + tbmarquee.Width) / v;
                    doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(time));
                    // Animates the attached Canvas.Left property, so the text moves only while
                    // tbmarquee sits in a Canvas.
                    Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath("(Canvas.Left)"));
                    // The one animation is added once; a reload changes it and begins it again.
                    if (!_storyBoard.Children.Contains(doubleAnimation))
                        _storyBoard.Children.Add(doubleAnimation);
                    // Beginning the storyboard again on tbmarquee restarts it from From, so after
                    // a reload the new text enters from the right edge.
                    _storyBoard.Begin(tbmarquee, true);
                }
                processing = false;
            }
        }
        /// <summary>
        /// Stops polling before the base cleanup. The null check makes a later unload harmless.
        /// </summary>
        public override void clear()
        {
            if (_dataUpdater != null)
            {
                _dataUpdater.Tick -= new EventHandler(dataUpdater_Tick);
                _dataUpdater.Stop();
                _dataUpdater = null;
            }
            base.clear();
        }
        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Same shutdown as clear, so whichever of the two comes first stops the timer.
        /// </summary>
        private void BaseMedia_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_dataUpdater != null)
            {
                _dataUpdater.Tick -= new EventHandler(dataUpdater_Tick);
                _dataUpdater.Stop();
                _dataUpdater = null;
            }
        }
    }
}
