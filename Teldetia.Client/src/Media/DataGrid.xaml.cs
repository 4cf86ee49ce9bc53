/*
 * Shows a dataset as a paged list. Cells read from a JSON file in the library folder are grouped
 * into rows of a DataTable, and the DataList view shows a fixed number of those rows at a time.
 * The constructor builds the table's columns and the grid view from the region's column keys,
 * loads the file, and starts a timer whose ticks call bindDataset to step to the next page. Paging
 * state lives in Current and index. excelToDataset resets them after a reload, and bindDataset
 * advances and wraps them. The columns must exist before the file is read, because cells go only
 * into columns the table already has.
 */
using log4net;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Teldetia.Client.Models;
using Teldetia.Client.Server;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for DataGrid.xaml
    /// </summary>
    public partial class DataGrid : BaseMedia
    {
        /// <summary>
        /// Set to underline in the constructor. As a public property it can be reached by bindings,
        /// since the control is its own DataContext.
        /// </summary>
        public TextDecorationCollection _dec { get; set; }
        private string _filePath;
        /// <summary>
        /// Seconds between pages.
        /// </summary>
        private int _updateInterval;
        private int _mediaId;
        private RegionOptions _option;
        /// <summary>
        /// Current is the first row of the next page to show. index is only used to detect when a
        /// page reached the last row.
        /// </summary>
        private int Current = 0, pageSize, index;
        /// <summary>
        /// Wraps imageSize, which the constructor sets to 100.
        /// </summary>
        public int ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; }
        }
        private int imagaColunmn = -1;
        private DataTable _dt = new DataTable();
        public DataSet ds = new DataSet();

        private DispatcherTimer _autopage;
        private bool processing = false;
        private System.Windows.Data.XmlDataProvider _xmlDataProvider
        {
            get;
            set;
        }
        private int imageSize;
        private DispatcherTimer _dataUpdater;
        public string rowVers;
        DatasetSheetDTO datasetSheet;
        public DataGrid(RegionOptions option)
            : base(option.width, option.height, option.top, option.left)
        {
            imageSize = 100;
            _option = option;
            InitializeComponent();
            mySourceElement.Text = option.RowHeight.ToString();
            this._dec = TextDecorations.Underline;
            _updateInterval = option.Pdurtion;
            // Durations below 1 second fall back to 5, so Pdurtion 0 turns a page every 5 seconds.
            if (_updateInterval < 1)
                _updateInterval = 5;           
            pageSize = option.line;
            // The control is its own DataContext, so bindings in its markup resolve against its
            // public members, such as _dec and ImageSize.
            this.DataContext = this;

            this.Height = option.height;
            this.Width = option.width;
            this.DataList.FontSize = option.font_size;
            // BrushConverter accepts color strings such as "#FF0000" or "Red". A string it can't
            // parse throws, and the constructor fails with it.
            this.DataList.Foreground = (System.Windows.Media.Brush)(new BrushConverter().ConvertFromString(option.font_color));

            setFontStyle(option);
            this.DataList.Height = option.height;
            this.DataList.Width = option.width;
            _mediaId = option.datasetid;
            // init must run before excelToDataset, because the reader fills only columns that
            // already exist in _dt; without them every row would be empty.
            init();           
            excelToDataset();
            _filePath = Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml";

            _autopage = new DispatcherTimer();
            _autopage.Interval = new TimeSpan(0, 0, 1);
            _autopage.Start();
            // The first tick comes after 1 second. dataRefresh_Tick then lengthens the interval,
            // so later pages change every _updateInterval seconds.
            _autopage.Tick += new EventHandler(dataRefresh_Tick);

            _dataUpdater = new DispatcherTimer();
            _dataUpdater.Interval = new TimeSpan(0, 0, 1);
            _dataUpdater.Start();
            _dataUpdater.Tick += new EventHandler(dataUpdater_Tick);
        }

        /// <summary>
        /// Maps the region's style onto the list. Normal, Bold and Italic each set one property and
        /// leave the other as it was; only the default case resets both.
        /// </summary>
        private void setFontStyle(RegionOptions option)
        {
            switch (option.Fstyle)
            {
                case Teldetia.Client.Models.FontStyle.Normal:
                    this.DataList.FontStyle = FontStyles.Normal;
                    break;

                case Teldetia.Client.Models.FontStyle.Bold:
                    this.DataList.FontWeight = FontWeights.Bold;
                    break;

                case Teldetia.Client.Models.FontStyle.Italic:
                    this.DataList.FontStyle = FontStyles.Italic;
                    break;

                case Teldetia.Client.Models.FontStyle.BoldItalic:
                    this.DataList.FontWeight = FontWeights.Bold;
                    this.DataList.FontStyle = FontStyles.Italic;
                    break;

                default:
                    this.DataList.FontStyle = FontStyles.Normal;
                    this.DataList.FontWeight = FontWeights.Normal;
                    break;
            }
        }

        private void bindDataset(RegionOptions option)
        {
            if (_dt.Rows.Count > 0)
            {
                var sourceTable = _dt;
                // Rebuilds the grid view on each call. The column adds inside init throw on names
                // already present and are ignored, so the rows in _dt are kept.
                init();
                var sourceLength = sourceTable.Rows.Count;
                // Computed before Current moves, so it is the row just past this page. The wrap
                // test below compares it with the row count.
                index = pageSize + Current;
                var someData = sourceTable.AsEnumerable().Skip(Current).Take(pageSize);
                // An empty page, as with pageSize 0, leaves the list as it was and Current
                // unchanged.
                if (someData != null && someData.Count() > 0)
                {
                    // CopyToDataTable copies the page rows into a new table. Its view becomes the
                    // list's data, and each column binding looks up its key in that view's rows.
                    DataList.DataContext = someData.CopyToDataTable().DefaultView;
                    // The next page starts right after this one. For example, with pageSize 5 and
                    // Current 0, rows 0–4 are shown and then Current becomes 5.
                    Current = Current + pageSize;
                    // Wraps to the first row once this page reached the end. For example, with 12
                    // rows and pageSize 5, the page starting at 10 gives index 15 >= 12 and resets
                    // to 0.
                    if (index >= sourceLength)
                    {
                        index = 0;
                        Current = 0;
                    }
                    this.DataList.Items.Refresh();
                }
            }
        }
        /// <summary>
        /// Returns the position of the first column whose value in row 0 ends in a tag like
        /// "#IMG/logo-1#", matched without regard to case, or -1 if none does. The table needs at
        /// least one row, since Rows[0] throws on an empty one.
        /// </summary>
        private int findImageCOlumn(DataTable dt)
        {
            var i = -1;
            var dr = dt.Rows[0];
            foreach (DataColumn col in dt.Columns)
            {
                i++;
                var dcol = dr[col].ToString();
                // The pattern is anchored only at the end, so "Menu #IMG/a_1#" matches but
                // "#IMG/a_1# x" does not. The name may hold letters, digits, '_' and '-'.
                var matches = System.Text.RegularExpressions.Regex.Match(dcol, @"#IMG/([A-Za-z0-9_\-]+)\#$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                if (matches.Success)
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Stops both timers when the control is unloaded.
        /// </summary>
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
            _autopage.Tick -= new EventHandler(dataRefresh_Tick);
            _autopage.Stop();
            _dataUpdater.Tick -= new EventHandler(dataRefresh_Tick);
            _dataUpdater.Stop();
        }
        protected async void dataUpdater_Tick(object sender, EventArgs e)
        {
        }
        public void excelToDataset()
        {
            // The file is read only if it exists; otherwise the table and the page state stay as
            // they were. Whatever its extension, the content is parsed as JSON.
            if (System.IO.File.Exists(Teldetia.Client.Properties.Settings.Default.LibraryPath+"\\"+ _mediaId + ".xml"))
            {
                using (var reader = new StreamReader(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml"))
                {
                    // Rows are cleared but columns kept, so the columns built by init stay in
                    // place.
                    _dt.Rows.Clear();
                    var jsonString = reader.ReadToEnd();
                    datasetSheet = JsonConvert.DeserializeObject<DatasetSheetDTO>(jsonString);
                    // Keeps the version of the data just loaded.
                    rowVers = datasetSheet.VersionStamp.ToString();
                    // Cells are grouped by RowNO, with groups in order of first appearance, and
                    // each group becomes one table row.
                    foreach (var group in datasetSheet.DatasetSheetCells.GroupBy(x => x.RowNO))
                    {
                        var row = _dt.NewRow();
                        foreach (var col in group)
                        {
                            // A cell with ColumnNo 3 goes to column "A3". A cell whose column is
                            // not among the region's keys is dropped.
                            var colStr = "A" + col.ColumnNo;
                            if (_dt.Columns.Contains(colStr))
                            {
                                row[colStr] = col.value;
                            }
                        }
                        if (row != null)
                            _dt.Rows.Add(row);
                    }
                    // A reload starts paging again from the first row.
                    index = 0;
                    Current = 0;
                }
                processing = false;
                // Shows the first page of the new data at once instead of waiting for the timer.
                bindDataset(_option);
            }
        }
        private void Media_Loaded(object sender, RoutedEventArgs e)
        {
            // Uses the same step as the timer, so each call moves one page forward.
            this.bindDataset(_option);
        }
        /// <summary>
        /// Builds a fresh GridView with one column per key in the region's columns, using the key
        /// as both header and binding path. It also adds the same key to _dt as a string column.
        /// </summary>
        private void init()
        {           
            GridView LnewGridView = new GridView();

            int i = 1;

            foreach (var item in this._option.columns)
            {
                GridViewColumn NewGridViewColumn = new GridViewColumn();
                System.Windows.Data.Binding DB = new System.Windows.Data.Binding();

                NewGridViewColumn.DisplayMemberBinding = DB;
                DB.Path = new PropertyPath(item.Key);

                NewGridViewColumn.Header = item.Key;
                NewGridViewColumn.DisplayMemberBinding = DB;

                // Adding a name that _dt already has throws. The catch skips it, which lets init
                // run again for every page.
                try
                {
                    _dt.Columns.Add(item.Key, typeof(string));
                }
                catch { }
                 LnewGridView.Columns.Add(NewGridViewColumn);

                i = i + 1;
            }
            DataList.View = LnewGridView;
        }
        protected virtual void dataRefresh_Tick(object sender, EventArgs e)
        {
            // Set on every tick. The first tick changes the interval from 1 second to
            // _updateInterval, and later ticks set the same value again.
            _autopage.Interval = new TimeSpan(0, 0, _updateInterval);
            bindDataset(_option);
        }
    }
}
