/*
 * Shows rows from a locally stored feed file as a paged list, turning one page at a time on a
 * timer. The constructor builds a per-row item template and the matching string columns of _dt in
 * init(), then loads the .rsd JSON file into _dt through excelToDataset. Two DispatcherTimers
 * drive the control: _autopage calls bindDataset to show the next page, and _dataUpdater fetches
 * the feed on a background task and reloads _dt. clear() and the Unloaded handler stop both
 * timers.
 */
using Newtonsoft.Json;
using Teldetia.Client.Models;
using Teldetia.Client.Server;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for DataListRss.xaml
    /// </summary>
    public partial class DataListRss : Teldetia.Client.Media.BaseMedia
    {
        private string _filePath;
        /// <summary>
        /// Seconds between page turns, taken from option.Pdurtion.
        /// </summary>
        private int _updateInterval;
        private int _mediaId;
        private Teldetia.Client.Models.RegionOptions _option;
        /// <summary>
        /// Rows shown per page, from option.line.
        /// </summary>
        int pageSize;
        /// <summary>
        /// Offset in _dt of the first row of the next page to show.
        /// </summary>
        int Current = 0;
        /// <summary>
        /// Offset just past the page being shown; bindDataset compares it with the row count to
        /// wrap back to the start.
        /// </summary>
        int index;
        private System.Windows.Threading.DispatcherTimer _autopage;
        private System.Windows.Threading.DispatcherTimer _dataUpdater;
        private TeldeTiaSettings _teldeTiaSettings;

        private int imageSize;

        public int ImageSize { get => imageSize; set => imageSize = value; }

        private XmlDataProvider _xmlDataProvider { get; set; }
        public DataSet ds;
        public string rowVers;
        /// <summary>
        /// Wires the control in a fixed order: the template and columns first, then the timers,
        /// then the first load from disk.
        /// </summary>
        public DataListRss(Teldetia.Client.Models.RegionOptions option, TeldeTiaSettings TeldeTiaSettings) : base(option.width, option.height, option.top, option.left)
        {
            imageSize = 100;
            this._teldeTiaSettings = TeldeTiaSettings;
            this._option = option;
            this.InitializeComponent();
            _updateInterval = option.Pdurtion;
            // A zero or negative duration falls back to five seconds, so the page timer never gets
            // a zero interval.
            if (_updateInterval < 1) _updateInterval = 5;
            pageSize = option.line;
            (this as FrameworkElement).Height = (double)option.height;
            (this as FrameworkElement).Width = (double)option.width;
            // init() must run before excelToDataset, because excelToDataset only fills properties
            // whose names already exist as columns of _dt.
            init();
            _mediaId = option.datasetid;
            lvDataBinding.Height = (double)option.height;
            lvDataBinding.Width = (double)option.width;
            this._filePath = Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + this._mediaId + ".xml";
            this._autopage = new System.Windows.Threading.DispatcherTimer();
            this._autopage.Tick += new System.EventHandler(dataRefresh_Tick);
            this._autopage.Start();
            this._autopage.Interval = new System.TimeSpan(0, 0, _updateInterval);
            //auto updata dataset from server
            this._dataUpdater = new System.Windows.Threading.DispatcherTimer();
            this._dataUpdater.Tick += new System.EventHandler(dataUpdater_Tick);
            this._dataUpdater.Start();
            // Seconds between feed downloads, taken from option.DataListUpdateInterval.
            this._dataUpdater.Interval = new System.TimeSpan(0, 0, this._option.DataListUpdateInterval);

            // Loads whatever .rsd file is already on disk, so rows can show before the first
            // server download finishes.
            excelToDataset();
        }
        /// <summary>
        /// Builds the list's panel from a XAML string: orient 2 gives a vertical StackPanel and
        /// every other value a horizontal one, both aligned to the top.
        /// </summary>
        private System.Windows.Controls.ItemsPanelTemplate GetItemsPanelTemplate(int orient)
        {
            string strOrient = string.Empty;
            switch (orient)
            {
                case 2:
                    strOrient = "Vertical";
                    break;
                default:
                    strOrient = "Horizontal";
                    break;

            }
            string xaml = @"<ItemsPanelTemplate   xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
                            <StackPanel Name='stack' VerticalAlignment='Top' Orientation='" + strOrient + "'></StackPanel></ItemsPanelTemplate>";
            return System.Windows.Markup.XamlReader.Parse(xaml) as ItemsPanelTemplate;
        }
        /// <summary>
        /// Shows the next pageSize rows of _dt and advances Current, wrapping to the start after
        /// the last page. With 7 rows and pageSize 3, calls show rows 0–2, 3–5, then just row 6;
        /// index 9 ≥ 7 resets Current to 0. The last page can be short. With no rows the method
        /// returns early and leaves the previous page on screen.
        /// </summary>
        private void bindDataset(Teldetia.Client.Models.RegionOptions option)
        {

            if (_dt.Rows.Count == 0)
                return;
            var Rows = _dt;
            var count = Rows.Rows.Count;
            index = pageSize + Current;
            IEnumerable<DataRow> query = _dt.AsEnumerable().Skip(Current).Take(pageSize);
            // With pageSize zero or less, Take yields nothing and no page is bound.
            if (!(query == null || query.Count() <= 0))
            {
                var t = query.CopyToDataTable();

                // The page is a copy of the rows, so later changes to _dt don't affect the page on
                // screen until the next call.
                lvDataBinding.ItemsSource = t.DefaultView;
                Current = Current + pageSize;
                if (index >= count)
                {
                    index = 0;
                    Current = 0;
                }

                lvDataBinding.Items.Refresh();
            }


        }
        
        /// <summary>
        /// Detaches and stops both timers. The null checks let this run after clear(), or run
        /// twice, without effect.
        /// </summary>
        private void Media_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {

            if (this._autopage != null)
            {
                this._autopage.Tick -= new System.EventHandler(dataRefresh_Tick);
                this._autopage.Stop();
                this._autopage = null;
            }
            if (this._dataUpdater != null)
            {
                this._dataUpdater.Tick -= new System.EventHandler(dataUpdater_Tick);
                this._dataUpdater.Stop();
                this._dataUpdater = null;
            }
        }
        protected virtual void dataRefresh_Tick(object sender, System.EventArgs e)
        {
            this.bindDataset(this._option);
        }
        int imagaColunmn = -1;
        /// <summary>
        /// Set while a download is in progress, so overlapping ticks return at once; excelToDataset
        /// also clears it.
        /// </summary>
        bool processing = false;
        /// <summary>
        /// Downloads the feed on a thread-pool task and then reloads _dt from the .rsd file. The
        /// bool result of GetRssFeed is not inspected. If the download throws, the await rethrows,
        /// the catch takes it, and the reload is skipped.
        /// </summary>
        protected async void dataUpdater_Tick(object sender, System.EventArgs e)
        {
            if (processing)
                return;
            var dservice = new DataSetService();
            processing = true;

            Task<bool> workerTask = Task<bool>.Factory.StartNew(() =>
            {
                return dservice.GetRssFeed(_mediaId, Teldetia.Client.Properties.Settings.Default.LibraryPath, _mediaId + ".rsd", _teldeTiaSettings.token, _teldeTiaSettings.HardwareKey, _teldeTiaSettings.AuthorizationCode);
            });
            try
            {
                // Awaited from a dispatcher tick, the continuation resumes on the UI thread, so
                // excelToDataset changes _dt on the same thread that bindDataset reads it.
                await workerTask;
                this.excelToDataset();
            }
            catch
            {
                // A feed file that can't be read is left as it is; the next tick fetches it again.
            }
            // Cleared after success or failure so that the next tick can try again.
            processing = false;
        }
        DataTable _dt = new DataTable();//记录当前查询的数据
        /// <summary>
        /// Replaces all rows of _dt with the items in the .rsd JSON file, copying each public
        /// property of an RssItem into the column of the same name. If the file is missing, nothing
        /// changes. The new rows are not bound here; the next page tick shows them from the first
        /// row.
        /// </summary>
        public void excelToDataset()
        {
            if (System.IO.File.Exists(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".rsd"))
            {
                using (System.IO.StreamReader streamReader = new System.IO.StreamReader(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + _mediaId + ".rsd"))
                {
                    // Rows are cleared before parsing. If the JSON is invalid, the table stays
                    // empty and bindDataset keeps showing the last page.
                    _dt.Rows.Clear();
                    using (JsonReader jsonReader = new JsonTextReader(streamReader))
                    {
                        var serializer = new JsonSerializer();
                        var items = serializer.Deserialize<List<RssItem>>(jsonReader);
                        // A JSON null leaves _dt empty and returns before the paging offsets are
                        // reset.
                        if (items == null)
                            return;
                        foreach (var item in items)
                        {
                            // Null entries in the list are skipped, and their new row is never
                            // added.
                            DataRow dataNew = _dt.NewRow();
                            if (item == null)
                                continue;
                            foreach (var property in item.GetType().GetProperties())
                            {
                                var name = property.Name;

                                // Properties without a column defined by the layout are ignored,
                                // so the layout decides which feed fields are kept.
                                if (_dt.Columns.Contains(name))
                                {
                                    dataNew[name] = property.GetValue(item);

                                }
                            }
                            if (dataNew != null)
                                _dt.Rows.Add(dataNew);
                        }

                    }
                    // Paging restarts at the first row, because the old offsets may exceed the new
                    // row count.
                    index = 0;
                    Current = 0;
                }
                processing = false;
            }
        }
        /// <summary>
        /// Binds the first page at once instead of waiting a full page interval.
        /// </summary>
        private void Media_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            this.bindDataset(this._option);


        }
        /// <summary>
        /// Builds the row template as a Canvas of ListWidth × ListHeight. Each layout item adds
        /// either a TextBlock or an Image, bound to a field of the row by the item's name.
        /// Positions, sizes and font size are multiplied by scaleFactor; for example, left 10 with
        /// a factor of 1.5 places the element at 15.
        /// </summary>
        private void init()
        {
          
            mySourceElement.Text = "SB_Height";
            var t = new DataTemplate();
            var myCardHolder = new FrameworkElementFactory(typeof(System.Windows.Controls.Canvas));
            myCardHolder.Name = "myComboFactory";
            myCardHolder.SetValue(FrameworkElement.HeightProperty, _option.ListHeight);
            myCardHolder.SetValue(FrameworkElement.WidthProperty, _option.ListWidth);
            foreach (var item in _option.listitems)
            {

                if (!item.isImage)
                {

                    var m = new FrameworkElementFactory(typeof(TextBlock));
                    // The binding path is the item name, which matches the column added below, so
                    // each DataRowView row supplies the value.
                    m.SetBinding(TextBlock.TextProperty, new Binding(item.name));
                    m.SetValue(Canvas.LeftProperty, item.left* _option.scaleFactor);
                	m.SetValue(Canvas.TopProperty, item.top * _option.scaleFactor);
                	m.SetValue(FrameworkElement.HeightProperty, item.height * _option.scaleFactor);
                	m.SetValue(FrameworkElement.WidthProperty, item.width * _option.scaleFactor);
                	m.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
                    m.SetValue(TextBlock.LineHeightProperty, 0.0036);

                    setFontStyle(item, m);
                    m.SetValue(TextBlock.FontFamilyProperty, new FontFamily(Helper.GetFontName(item.FontType)));
                    m.SetValue(TextBlock.FontSizeProperty, item.Fsize * _option.scaleFactor);
                    // BrushConverter accepts color names or hex strings such as "#FF0000".
                    m.SetValue(TextBlock.ForegroundProperty, new BrushConverter().ConvertFromString(item.Fcolor) as SolidColorBrush);
                    myCardHolder.AppendChild(m);
                }
                else
                {
                    
                    var m = new FrameworkElementFactory(typeof(System.Windows.Controls.Image));
                    m.SetValue(Canvas.LeftProperty, item.left * _option.scaleFactor);
                    m.SetValue(Canvas.TopProperty, item.top * _option.scaleFactor);
                    

                    m.SetValue(FrameworkElement.HorizontalAlignmentProperty, System.Windows.HorizontalAlignment.Left);
                    m.SetValue(FrameworkElement.VerticalAlignmentProperty, System.Windows.VerticalAlignment.Top);
                    
                    m.SetValue(FrameworkElement.WidthProperty, item.width * _option.scaleFactor);
                    m.SetValue(FrameworkElement.HeightProperty, item.height * _option.scaleFactor);
                    // The column holds a path or URI string, which the converter turns into a
                    // bitmap.
                    m.SetBinding(System.Windows.Controls.Image.SourceProperty, new Binding(item.name) { Converter = new StringToBitmapImageConverter() });
                    myCardHolder.AppendChild(m);
                }
                try
                {
                    // A duplicate item name throws DuplicateNameException, which is swallowed, so
                    // items with the same name share one column.
                    _dt.Columns.Add(item.name, typeof(string));
                }
                catch { }
            }
            
            t.VisualTree = myCardHolder;
            lvDataBinding.ItemTemplate = t;
            // option.orientation decides whether rows stack vertically or horizontally.
            lvDataBinding.ItemsPanel = GetItemsPanelTemplate(_option.orientation);
        }
        /// <summary>
        /// Stops and detaches both timers the same way the Unloaded handler does, then runs the
        /// base cleanup.
        /// </summary>
        public override void clear()
        {
            if (this._autopage != null)
            {
                this._autopage.Tick -= new System.EventHandler(dataRefresh_Tick);
                this._autopage.Stop();
                this._autopage = null;
            }
            if (this._dataUpdater != null)
            {
                this._dataUpdater.Tick -= new System.EventHandler(dataUpdater_Tick);
                this._dataUpdater.Stop();
                this._dataUpdater = null;
            }
            base.clear();
        }
        /// <summary>
        /// Applies the item's weight, slant and underline to a text element factory. Bold sets only
        /// the weight and Italic only the style, leaving the other at the TextBlock default. Normal
        /// and unknown values set both to normal.
        /// </summary>
        private void setFontStyle(DataListRegionColumn listitem, FrameworkElementFactory cardHolder)
        {
            switch (listitem.Fstyle)
            {

                case Teldetia.Client.Models.FontStyle.Normal:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Normal);
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Normal);
                    break;
                case Teldetia.Client.Models.FontStyle.Bold:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
                    break;
                case Teldetia.Client.Models.FontStyle.Italic:
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Italic);

                    break;
                case Teldetia.Client.Models.FontStyle.BoldItalic:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Bold);
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Italic);

                    break;
                default:
                    cardHolder.SetValue(TextBlock.FontWeightProperty, System.Windows.FontWeights.Normal);
                    cardHolder.SetValue(TextBlock.FontStyleProperty, System.Windows.FontStyles.Normal);
                    break;
            }

            // Only Underline adds a decoration; every other line style leaves the text
            // undecorated.
            switch (listitem.Lstyle)
            {

                case FontLineStyle.Underline:
                    cardHolder.SetValue(TextBlock.TextDecorationsProperty, System.Windows.TextDecorations.Underline);
                    break;



                default:
                    break;
            }



        }


    }

    /// <summary>
    /// Turns a string bound from a row into a BitmapImage for an Image element.
    /// </summary>
    public class StringToBitmapImageConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String path = value as string;
            // An empty or null cell yields no image instead of an error.
            if (string.IsNullOrEmpty(path))
                return null;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            // RelativeOrAbsolute accepts both full URIs and relative paths.
            image.UriSource = new Uri(path, UriKind.RelativeOrAbsolute);
            image.EndInit();

            RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.LowQuality);
            return image;
        }

        /// <summary>
        /// Image bindings only read from the row, so there is no reverse conversion.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
