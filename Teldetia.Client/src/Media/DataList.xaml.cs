/*
 * Shows a paged list of dataset rows in a region, showing one page at a time and reloading the
 * data when the server reports a newer version. The constructor builds a card template for each
 * row and matching string columns from the region's column definitions. It then reads the cached
 * dataset file into the shared table _dt and starts two dispatcher timers. One timer pages through
 * _dt with bindDataset; the other polls the server version, downloads a newer file and re-parses
 * it with excelToDataset. The paging offsets and version stamp are fields shared by these methods,
 * and clear or the Unloaded handler stops both timers.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Teldetia.Client;
using System.Data;
using log4net;
using Newtonsoft.Json;
using Teldetia.Client.Models;
using Teldetia.Client.Server;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for DataList.xaml
    /// </summary>
    public partial class DataList : BaseMedia
    {
        private string _filePath;
        /// <summary>
        /// _Current is the row offset where the next page starts; bindDataset advances it by
        /// pageSize and excelToDataset resets it to 0.
        /// </summary>
        private int _Current = 0;
        private int _imagaColunmn = -1;
        public DataSet ds;
        /// <summary>
        /// rowVers holds the version stamp of the last parsed file as a string; dataUpdater_Tick
        /// downloads only when the server reports a different value.
        /// </summary>
        public string rowVers;

        /// <summary>
        /// _dt gets its columns from init and its rows from excelToDataset, and bindDataset copies
        /// page slices out of it.
        /// </summary>
        DataTable _dt = new DataTable();
        int pageSize, index;
        private int _updateInterval, _mediaId;
        private RegionOptions _option;
        private DispatcherTimer _autopage;
        private DispatcherTimer _dataUpdater;
        /// <summary>
        /// processing is true while a download and re-parse are running, so a later 8-second tick
        /// doesn't start a second one.
        /// </summary>
        bool processing;
        private TeldeTiaSettings _teldeTiaSettings;

        private int imageSize;
        public int ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; }
        }


        #region constructors
        public DataList(RegionOptions option, TeldeTiaSettings TeldeTiaSettings)
            : base(option.width, option.height, option.top, option.left)
        {
            imageSize = 100;
            _teldeTiaSettings = TeldeTiaSettings;
            
            // _option must be set before init runs, because init reads column layouts and sizes
            // from it.
            _option = option;
            InitializeComponent();
            _updateInterval = option.Pdurtion;
            // A display duration below one second falls back to 5 seconds per page.
            if (_updateInterval < 1) _updateInterval = 5;
            pageSize = option.line;
            this.Height = option.height;
            this.Width = option.width;
            // init must run before excelToDataset: the parser keeps only cells whose column
            // already exists in _dt, so with no columns every row would come out empty.
            init();
            // _mediaId must be assigned before excelToDataset, which builds the file path from it.
            _mediaId = option.datasetid;
            excelToDataset();
            lvDataBinding.Height = option.height;
            lvDataBinding.Width = option.width;

            _filePath = Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml";
            _autopage = new DispatcherTimer();
            // Each tick of this timer shows the next page, so a page stays on screen for
            // _updateInterval seconds.
            _autopage.Interval = new TimeSpan(0, 0, _updateInterval);
            _autopage.Start();
            _autopage.Tick += new EventHandler(dataRefresh_Tick);

            _dataUpdater = new DispatcherTimer();
            // The server version is polled every 8 seconds, independent of the paging interval.
            _dataUpdater.Interval = new TimeSpan(0, 0, 8);
            _dataUpdater.Start();
            _dataUpdater.Tick += new EventHandler(dataUpdater_Tick);
        }

        
        #endregion

        /// <summary>
        /// Builds the list's items panel from a XAML string at run time: orient 2 gives a vertical
        /// StackPanel, and any other value gives a horizontal one.
        /// </summary>
        ItemsPanelTemplate GetItemsPanelTemplate(int orient)
        {
            string orientation = orient == 2 ? "Vertical" : "Horizontal";
            string myItemsPanelTemplate =
            @"<ItemsPanelTemplate   xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
                            <StackPanel Name='stack' VerticalAlignment='Top' Orientation='" + orientation + "'></StackPanel></ItemsPanelTemplate>";

            return XamlReader.Parse(myItemsPanelTemplate) as ItemsPanelTemplate;
        }
        private XmlDataProvider _xmlDataProvider
        {
            get;
            set;
        }
        /// <summary>
        /// Shows the next pageSize rows and wraps to the start after the last page. With 7 rows and
        /// pageSize 3, successive calls show rows 0-2, then 3-5, then row 6 alone (index 9 &gt;= 7
        /// resets both offsets), then rows 0-2 again. An empty table, or a page size of zero that
        /// takes no rows, leaves the current items in place. The option argument is not read.
        /// </summary>
        private void bindDataset(RegionOptions option)
        {
            if (_dt.Rows.Count != 0)
            {
                DataTable dt = _dt;
                int totalCount = dt.Rows.Count;
                index = pageSize + _Current;

                
                    var data = _dt.AsEnumerable().Skip(_Current).Take(pageSize);
                    if (data != null && data.Count() > 0)
                    {
                        // CopyToDataTable gives the page its own table, so the view bound to the
                        // list doesn't change when excelToDataset later clears and refills _dt.
                        this.lvDataBinding.ItemsSource = data.CopyToDataTable().DefaultView;
                        _Current += pageSize;
                        // index is the end of the page just shown; once it reaches the row count,
                        // the next call starts again from row 0.
                        if (index >= totalCount)
                        {
                            index = 0;
                            _Current = 0;
                        }
                        this.lvDataBinding.Items.Refresh();
                    }
            }
        }
        /// <summary>
        /// Stops and releases both timers when the control unloads; clear does the same, and the
        /// null checks make whichever runs second do nothing.
        /// </summary>
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_autopage != null)
            {
                // A new delegate for the same instance method compares equal to the one added, so
                // this removes the handler.
                _autopage.Tick -= new EventHandler(dataRefresh_Tick);
                _autopage.Stop();
                _autopage = null;
            }

            if (_dataUpdater != null)
            {
                _dataUpdater.Tick -= new EventHandler(dataUpdater_Tick);
                _dataUpdater.Stop();
                _dataUpdater = null;
            }
        }
        #region events

        protected virtual void dataRefresh_Tick(object sender, EventArgs e)
        {
            bindDataset(_option);
        }

        /// <summary>
        /// Runs on the dispatcher thread. Both server calls run on the thread pool so the UI keeps
        /// rendering while they wait. Each await resumes on the dispatcher thread, so
        /// excelToDataset changes _dt on the same thread that bindDataset reads it from.
        /// </summary>
        protected async void dataUpdater_Tick(object sender, EventArgs e)
        {
            var dservice = new DataSetService();
            var getDataSetVerTask = Task<string>.Factory.StartNew(() => dservice.DataSetVersion(_mediaId.ToString(), _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode));
            await getDataSetVerTask;
            // A version of "0", the version already loaded, or a download still running means
            // nothing is done on this tick.
            if (getDataSetVerTask.Result != "0" && getDataSetVerTask.Result != rowVers && !processing)
            {
                processing = true;
                // The download is given the library folder and the file name <mediaId>.xml, the
                // same file that excelToDataset reads.
                var getDataSetTask = Task<bool>.Factory.StartNew(() => dservice.GetDataset(_mediaId, Client.Properties.Settings.Default.LibraryPath, "" + _mediaId + ".xml", _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode));
                try
                {
                    await getDataSetTask;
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
        /// Parses the cached file for _mediaId as JSON into a DatasetSheetDTO and rebuilds the rows
        /// of _dt; a missing file leaves _dt and the offsets unchanged.
        /// </summary>
        public void excelToDataset()
        {
            if (File.Exists(Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml"))
            {
                using (var filereader = new System.IO.StreamReader(Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".xml"))
                {
                    _dt.Rows.Clear();
                    DatasetSheetDTO dto;
                    using (var reader = new JsonTextReader(filereader))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        dto = serializer.Deserialize<DatasetSheetDTO>(reader);
                    }
                    // dataUpdater_Tick compares the server's version against this stamp to decide
                    // whether to download again.
                    rowVers = dto.VersionStamp.ToString();

                    // Cells are grouped by row number, so each distinct RowNO becomes one DataRow,
                    // in the order that number first appears among the cells.
                    var srcIdTables = dto.DatasetSheetCells.GroupBy(x => x.RowNO);
                    foreach (var srcIdTable in srcIdTables)
                    {
                        var row = _dt.NewRow();
                        foreach (var item in srcIdTable)
                        {
                            // A cell maps to the table column named "A" plus its column number,
                            // e.g. ColumnNo 3 to "A3". A cell whose name isn't among the
                            // configured list items is dropped, and a row with no kept cells is
                            // still added with every value empty.
                            var column = "A" + item.ColumnNo;
                            if (_dt.Columns.Contains(column))
                            {
                                row[column] = item.value;
                            }
                        }
                        if (row != null)
                            _dt.Rows.Add(row);
                    }

                    // Resetting the offsets makes the next paging tick show the first page of the
                    // new data.
                    index = 0;
                    _Current = 0;
                }
                // dataUpdater_Tick also clears processing when the file is missing or can't be read.
                processing = false;
            }
        }

        /// <summary>
        /// Shows the first page as soon as the control loads instead of waiting for the first
        /// paging tick.
        /// </summary>
        private void Media_Loaded(object sender, RoutedEventArgs e)
        {
            bindDataset(_option);
        }
        #endregion

        #region init methods
        /// <summary>
        /// Builds the item template from _option.listitems: a Canvas of ListHeight by ListWidth for
        /// each row, holding one positioned TextBlock or Image per column. It also adds a string
        /// column of the same name to _dt, so each element binds to its cell through the row view.
        /// </summary>
        private void init()
        {
            mySourceElement.Text = "SB_Height";
            DataTemplate datatemplate = new DataTemplate();
            FrameworkElementFactory cardHolder = new FrameworkElementFactory(typeof(Canvas));
            cardHolder.Name = "myComboFactory";
            cardHolder.SetValue(Canvas.HeightProperty, _option.ListHeight);
            cardHolder.SetValue(Canvas.WidthProperty, _option.ListWidth);

            foreach (DataListRegionColumn listitem in _option.listitems)
            {
                if (!listitem.isImage)
                {
                    FrameworkElementFactory textBlock = new FrameworkElementFactory(typeof(TextBlock));
                    textBlock.SetBinding(TextBlock.TextProperty, new Binding(listitem.name));
                    // Layout values are scaled by scaleFactor; left 10 with scaleFactor 1.5 places
                    // the text at 15.
                    textBlock.SetValue(Canvas.LeftProperty, listitem.left * _option.scaleFactor);
                    textBlock.SetValue(Canvas.TopProperty, listitem.top * _option.scaleFactor);
                    textBlock.SetValue(Canvas.HeightProperty, listitem.height * _option.scaleFactor);
                    textBlock.SetValue(Canvas.WidthProperty, listitem.width * _option.scaleFactor);
                    textBlock.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                    textBlock.SetValue(TextBlock.LineHeightProperty, 0.0036);
                    setFontStyle(listitem, textBlock);

                    textBlock.SetValue(TextBlock.FontFamilyProperty, new FontFamily(Helper.GetFontName(listitem.FontType)));
                    textBlock.SetValue(TextBlock.FontSizeProperty, listitem.Fsize * _option.scaleFactor);

                    // Fcolor is parsed by BrushConverter, so it takes the forms WPF accepts, such
                    // as a color name or #RRGGBB.
                    textBlock.SetValue(TextBlock.ForegroundProperty, (SolidColorBrush)new BrushConverter().ConvertFromString(listitem.Fcolor));

                    cardHolder.AppendChild(textBlock);
                }
                else
                {
                    FrameworkElementFactory image = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
                    image.SetValue(Canvas.LeftProperty, listitem.left * _option.scaleFactor);
                    image.SetValue(Canvas.TopProperty, listitem.top * _option.scaleFactor);
                    image.SetValue(Canvas.WidthProperty, listitem.width * _option.scaleFactor);
                    image.SetValue(Canvas.HeightProperty, listitem.height * _option.scaleFactor);
                    // StringToBitmapImageConverter turns the cell's string into the image source.
                    image.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding(listitem.name) { Converter = new StringToBitmapImageConverter() });
                    cardHolder.AppendChild(image);
                }

                // DataTable.Columns.Add throws on a name already present, so two list items with
                // the same name share one column while both template elements bind to it.
                try
                {
                    //add data-recordset column
                    _dt.Columns.Add(listitem.name, typeof(string));
                }
                catch { }
            }
            datatemplate.VisualTree = cardHolder;
            this.lvDataBinding.ItemTemplate = datatemplate;
            this.lvDataBinding.ItemsPanel = GetItemsPanelTemplate(_option.orientation);
        }
        #endregion


        /// <summary>
        /// Stops both timers the same way Media_Unloaded does, then lets the base class clear the
        /// media.
        /// </summary>
        public override void clear()
        {
            if (_autopage != null)
            {
                _autopage.Tick -= new EventHandler(dataRefresh_Tick);
                _autopage.Stop();
                _autopage = null;
            }

            if (_dataUpdater != null)
            {
                _dataUpdater.Tick -= new EventHandler(dataUpdater_Tick);
                _dataUpdater.Stop();
                _dataUpdater = null;
            }

            base.clear();
        }

        /// <summary>
        /// Applies weight, slant and underline to the TextBlock factory passed in. Bold sets only
        /// the weight and Italic only the style, leaving the other at its default; Normal and
        /// unknown values set both explicitly.
        /// </summary>
        private void setFontStyle(DataListRegionColumn listitem, FrameworkElementFactory cardHolder)
        {
            switch (listitem.Fstyle)
            {
                case Models.FontStyle.Normal:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, FontWeights.Normal);
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Normal);
                    break;
                case Models.FontStyle.Bold:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                    break;
                case Models.FontStyle.Italic:
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Italic);
                    break;
                case Models.FontStyle.BoldItalic:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Italic);
                    break;
                default:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, FontWeights.Normal);
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Normal);
                    break;
            }
            // Only Underline adds a decoration; other line styles add none.
            FontLineStyle lstyle = listitem.Lstyle;
            if (lstyle == FontLineStyle.Underline)
            {
                cardHolder.SetValue(TextBlock.TextDecorationsProperty, TextDecorations.Underline);
            }
        }

        
    }
}
