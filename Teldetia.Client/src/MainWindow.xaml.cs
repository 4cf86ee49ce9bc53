/*
 * Runs a full-screen WPF window that plays scheduled layouts. At start-up it loads encrypted
 * settings and saved manager state, then builds an AppWorker from them, which raises schedule
 * changes; each change is moved onto the UI thread and builds the next layout. A layout is read
 * from JSON in the library folder and scaled evenly to the primary screen. It is drawn as Region
 * controls on whichever of view1 and view2 is not showing, faded in over the old canvas, and the
 * old canvas is cleared when the fade ends. When every region has expired the worker is asked for
 * the next layout, with _changingLayout blocking repeat requests; a failed or empty layout shows a
 * splash image and retries, and a system layout turns the monitor off.
 */
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using Teldetia.Client.LogManger;
using Teldetia.Client.Managers;
using Teldetia.Client.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;

namespace Teldetia.Client
{
    public partial class MainWindow : Window
    {
        #region Properties
        /// <summary>
        /// Created in Window_ContentRendered. It raises ScheduleChangeEvent and is asked for the
        /// next layout when all regions expire or the retry timer fires. It stays null until
        /// start-up reaches that point.
        /// </summary>
        private AppWorker _appWorker;
        
        /// <summary>
        /// Deserialised from the AppData TeldeTia folder by setManagers, or created empty if that
        /// fails, then handed by reference to AppWorker.
        /// </summary>
        private ChangeTrackerManager _changeTrackerManager;
        
        /// <summary>
        /// Retry timer armed only by the failure path of ChangeToNextLayout; both
        /// ChangeToNextLayout and the tick handler detach and stop it, so each arming fires at most
        /// once.
        /// </summary>
        private DispatcherTimer timer;

        /// <summary>
        /// Loaded or created in setManagers and shared with AppWorker and every Region;
        /// PrepareLayout accepts a background image only when this manager lists its path.
        /// </summary>
        private RequiredFileManager _requiredFileManager;
        /// <summary>
        /// Design width and height of the current layout, in the layout's own units, taken from the
        /// JSON before scaling.
        /// </summary>
        private double _layoutWidth;
        private double _layoutHeight;
        /// <summary>
        /// Uniform factor from layout units to screen pixels: the smaller of the two axis ratios,
        /// so the whole layout fits on screen.
        /// </summary>
        private double _scaleFactor;
        /// <summary>
        /// Regions of the layout now showing; null when none is shown, which makes DestroyLayout
        /// and the elapsed handler return without doing anything.
        /// </summary>
        private List<Region> _regions;
        private Teldetia.Client.LogManger.ILogger logger = new Logger(typeof(MainWindow));

        /// <summary>
        /// Canvas the current layout is drawn on, either view1 or view2 once PrepareLayout has
        /// chosen; set to null by the failure path.
        /// </summary>
        private Canvas mainGrid;

        /// <summary>
        /// Primary screen size captured once in the constructor and used for all later scaling.
        /// </summary>
        private System.Windows.Size _clientSize;

        /// <summary>
        /// Decrypted by LoadAppSettings; it stays null if the file cannot be read, and is still
        /// passed on to AppWorker and each Region.
        /// </summary>
        private TeldeTiaSettings _appsettings;

        /// <summary>
        /// Shared with every Region and flushed when the window closes.
        /// </summary>
        private StatLog _statLog;

        /// <summary>
        /// Statistic for the layout now showing: opened in PrepareLayout with its start time, then
        /// closed and recorded when the next schedule change arrives.
        /// </summary>
        private Teldetia.Client.LogManger.Stat _stat;

        /// <summary>
        /// Schedule and layout ids last announced by the worker, copied into stats and region
        /// options.
        /// </summary>
        private int _scheduleId;

        private int _layoutId;

        /// <summary>
        /// Secondary window toggled with the Up and Down keys.
        /// </summary>
        private ClientInfo _clientInfoForm;

        /// <summary>
        /// True from the start of a layout change until ChangeToNextLayout finishes. While it is
        /// set, region expiry events are ignored, so one expiry cannot request the next layout
        /// twice.
        /// </summary>
        bool _changingLayout = false;


        #endregion

        #region DLL Imports
        /// <summary>
        /// Injects a synthetic mouse movement; WakeupScreen uses it.
        /// </summary>
        [DllImport("user32.dll")]
        static extern void mouse_event(int dwFlags, int dx, int dy, int dwData, UIntPtr dwExtraInfo);

        [DllImport("user32.dll")]
        private static extern IntPtr SendNotifyMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Used to broadcast the monitor power commands.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Moves the system cursor, which this window keeps parked off screen.
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool SetCursorPos(int X, int Y);
        #endregion

        #region Constructors
        /// <summary>
        /// Settings are loaded here, before Window_Loaded creates the AppData TeldeTia folder. On a
        /// first run the file therefore cannot be opened, and _appsettings stays null.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            _clientSize = new System.Windows.Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            
            Thread.CurrentThread.Name = "UI Thread";
            LoadAppSettings();
            logger.LogInfoMessage("MainForm - Client Initialised");
            _statLog = new StatLog();
            _clientInfoForm = new ClientInfo();
            // The cursor is moved to a point off the screen and hidden on the window; the
            // MouseMove handler repeats the move whenever the mouse moves.
            SetCursorPos(-100, -100);
            this.Cursor = Cursors.None;

        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// ContentRendered fires after Loaded, so the folders that Window_Loaded creates exist
        /// before setManagers reads from them. Both managers must exist before AppWorker is built,
        /// because it takes them by reference. Any failure here shows a message box and closes the
        /// window.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            setManagers();
            try
            {
                // The ref parameters let the constructor assign the window's own fields, not just
                // copies of them.
                _appWorker = new AppWorker(ref _changeTrackerManager, ref _requiredFileManager, ref _appsettings, ref _clientInfoForm);
                // The handler is attached before InitializeComponents runs, so it is in place for
                // any schedule change raised from there on.
                _appWorker.ScheduleChangeEvent += new AppWorker.ScheduleChangeDelegate(schedule_ScheduleChangeEvent);
                _appWorker.InitializeComponents();

            }
            catch (Exception ex)
            {
                logger.LogException("Fatal Error initialising the application", ex);
                System.Windows.MessageBox.Show("Fatal Error initialising the application", "Fatal Error");
                this.Close();
                return;
            }

        }

        /// <summary>
        /// Each manager file is read on its own. A missing file, an unreadable one or XML of the
        /// wrong shape produces a fresh empty instance instead of an error. ScheduleLocation is set
        /// on both paths, overwriting any value taken from the file with one built from the current
        /// AppData folder and settings.
        /// </summary>
        private void setManagers() {
            //Create a changeTrackerManager
            try
            {             
                using (FileStream fs = System.IO.File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Teldetia.Client.Properties.Settings.Default.ChangeTrackerManager, System.IO.FileMode.Open))
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(ChangeTrackerManager));
                    _changeTrackerManager = (ChangeTrackerManager)serializer.Deserialize(fs);
                    _changeTrackerManager.ScheduleLocation = string.Format("{0}\\TeldeTia\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Teldetia.Client.Properties.Settings.Default.ScheduleFile);
                }
                
            }
            catch(Exception ex){

                _changeTrackerManager = new ChangeTrackerManager();
                _changeTrackerManager.ScheduleLocation = string.Format("{0}\\TeldeTia\\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Teldetia.Client.Properties.Settings.Default.ScheduleFile);
            }

            try
            {   
                using (FileStream fs = System.IO.File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Teldetia.Client.Properties.Settings.Default.RequiredFilesFile, System.IO.FileMode.Open))
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(RequiredFileManager));
                    _requiredFileManager = (RequiredFileManager)serializer.Deserialize(fs);
                    
                }
                
            }
            catch(Exception ex){
                
                _requiredFileManager = new RequiredFileManager();
                
            }
            try
            {
                // Regenerate runs on the loaded or the new manager alike; a failure is only
                // logged, so start-up continues.
                _requiredFileManager.Regenerate();
            }
            catch (Exception ex)
            {
                logger.LogException("MainForm - RequiredFileManager -- Regenerate failed because", ex);
            }

        
        }

        /// <summary>
        /// The settings file is DES encrypted. It is decrypted as it is read, with a key from
        /// Register.word and a fixed ASCII initialisation vector, and then XML-deserialised into
        /// TeldeTiaSettings. Any failure, including a wrong key, is logged and leaves _appsettings
        /// unchanged.
        /// </summary>
        private void LoadAppSettings()
        {
            try
            {
                using (FileStream fs = System.IO.File.Open(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia\\" + Teldetia.Client.Properties.Settings.Default.AppSettings, System.IO.FileMode.Open))
                {
                    System.Security.Cryptography.CryptoStream cStream1 = null;
                    System.Security.Cryptography.DESCryptoServiceProvider dESCryptoServiceProvider = new System.Security.Cryptography.DESCryptoServiceProvider();
                    using (cStream1 =
                     new System.Security.Cryptography.CryptoStream(
                       fs,
                       dESCryptoServiceProvider.CreateDecryptor(
                         System.Text.Encoding.ASCII.GetBytes(Register.word),
                         System.Text.Encoding.ASCII.GetBytes("InitVector")
                         ),
                       System.Security.Cryptography.CryptoStreamMode.Read))
                    {
                        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(TeldeTiaSettings));
                        _appsettings = (TeldeTiaSettings)serializer.Deserialize(cStream1);
                    }
                }
                logger.LogInfoMessage("Application Setings loaded");
            }
            catch (Exception ex)
            {
                logger.LogException("Unable to load AppSettings", ex);
            }         
        }

        /// <summary>
        /// Delegate shape used to queue ChangeToNextLayout on the dispatcher.
        /// </summary>
        private delegate void ChangeToNextLayoutDelegate(string layoutPath, bool IsSystemLayout);
        /// <summary>
        /// May be raised on a worker thread. The field updates and the stat record happen on the
        /// caller's thread, and only the UI work is marshalled. The previous layout's stat gets its
        /// end time here, so its span runs from PrepareLayout to this call.
        /// </summary>
        private void schedule_ScheduleChangeEvent(string layoutPath, int scheduleId, int layoutId, bool IsSystemLayout = false)
        {
            _changingLayout = true;
            _scheduleId = scheduleId;
            _layoutId = layoutId;
            //write the previous stat hit to log
            if (_stat != null)
            {
                _stat.TodDate = DateTime.Now;

                _statLog.RecordStat(_stat);
            }
            // this is a function called from a non Dispatcher thread. 
            if (!this.CheckAccess())
            {//this is not the dispatcher thread, you can't update the UI, we must use the Callback delegate
                // BeginInvoke queues the change and returns at once, so the caller does not wait
                // while the layout is built.
                this.Dispatcher.BeginInvoke(new ChangeToNextLayoutDelegate(ChangeToNextLayout), layoutPath, IsSystemLayout);
            }
            else//Its already on the right thread
                ChangeToNextLayout(layoutPath, IsSystemLayout);

        }

        /// <summary>
        /// Runs on the UI thread, and the order matters. The retry timer is stopped first so it
        /// cannot request a layout during the change. The old regions are detached before the new
        /// canvas is built. _changingLayout is cleared at the end, after success or after the
        /// failure path has armed a retry.
        /// </summary>
        private void ChangeToNextLayout(string layoutPath, bool IsSystemLayout)
        {
            try
            {
                if (timer != null)
                {
                    timer.Tick -= new EventHandler(splashScreenTimer_Tick);
                    timer.Stop();
                    timer = null;
                }

                DestroyLayout();
                // A system layout turns the monitor off and returns from inside the try block.
                // That return skips the reset at the end, so _changingLayout remains true and the
                // old canvas keeps what it holds.
                if (IsSystemLayout)
                {
                    SleepScreen();
                    return;
                }

                // Turns the monitor back on in case an earlier system layout turned it off.
                WakeupScreen();

                PrepareLayout(layoutPath);

            }
            catch (Exception ex)
            {
                // This catch also receives the deliberate "Default layout" exception that
                // PrepareLayout throws for an empty or 0.xlf path, so an unscheduled slot also
                // ends on the splash screen.
                logger.LogWarningMessage("MainForm - ChangeToNextLayout -Layout Change to " + layoutPath + " failed. Exception raised was: " + ex.Message);
                // The splash goes on the window background, so it shows through once both canvases
                // below are emptied and made transparent.
                ShowSplashScreen();
                DestroyLayout();
                if (mainGrid != null)
                {
                    // Every child is cast to Region and cleared, and its elapsed handler is
                    // removed so a leftover region cannot request another layout.
                    foreach (var a in mainGrid.Children)
                    {
                        Region region = (Region)a;
                        region.Clear();
                        region.DurationElapsedEvent -= temp_DurationElapsedEvent;

                    }
                    mainGrid.Children.Clear();
                    mainGrid.Background = Brushes.Transparent;
                    // Cleared so the next PrepareLayout chooses a canvas afresh.
                    mainGrid = null;
                }
                if (view1 != null) {
                    foreach (var a in view1.Children)
                    {
                        Region region = (Region)a;
                        region.Clear();
                        region.DurationElapsedEvent -= temp_DurationElapsedEvent;

                    }
                    view1.Children.Clear();
                    view1.Background = Brushes.Transparent;

                }
                if (view2 != null) {
                    foreach (var a in view2.Children)
                    {
                        Region region = (Region)a;
                        region.Clear();
                        region.DurationElapsedEvent -= temp_DurationElapsedEvent;

                    }
                    view2.Children.Clear();
                    view2.Background = Brushes.Transparent;

                }
                this.UpdateLayout();

                //create a timer so next tick will try and show a layout
                timer = new DispatcherTimer();
                // Ten seconds later the tick handler asks the worker for the next layout, so a
                // failed change is retried.
                timer.Interval = new TimeSpan(0, 0, 10);// 10 seconds
                timer.Tick += new EventHandler(splashScreenTimer_Tick);
                timer.Start();
            }
            _changingLayout = false;
        }


        /// <summary>
        /// Broadcasts WM_SYSCOMMAND with SC_MONITORPOWER to all top-level windows (handle 0xffff);
        /// an lParam of 2 turns the monitor off.
        /// </summary>
        private void SleepScreen()
        {
            int WM_SYSCOMMAND = 0x0112;
            int SC_MONITORPOWER_SLEEP = 61808; //Monitor shutoff
            SendMessage(new IntPtr(0xffff), WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER_SLEEP, (IntPtr)2);
            
        }

        /// <summary>
        /// Sends the same broadcast with lParam -1, which turns the monitor on. The one-pixel
        /// relative mouse move adds input activity as well.
        /// </summary>
        private void WakeupScreen() {
            int WM_SYSCOMMAND = 0x0112;
            int SC_MONITORPOWER_WAKEUP = 61808; //WakeUp Screen
            SendMessage(new IntPtr(0xffff), WM_SYSCOMMAND, (IntPtr)SC_MONITORPOWER_WAKEUP, (IntPtr)(-1));
            int MOUSEEVENTF_MOVE = 0x0001;
            mouse_event(MOUSEEVENTF_MOVE, 0, -1, 0, UIntPtr.Zero);
        }

        /// <summary>
        /// Builds the new layout on the spare canvas while it is hidden, then fades it in; the old
        /// canvas stays visible until animation_Completed clears it. Throws when there is no layout
        /// or the JSON cannot be read, and ChangeToNextLayout's catch then shows the splash.
        /// </summary>
        private void PrepareLayout(string layoutPath)
        {
            // Pick the hidden canvas to draw the new layout on
            mainGrid = null;
            // The canvas with no children gets the new layout and the higher z-index, so it fades
            // in on top. If view1 is filled, view2 is chosen; if both are empty, view1. If both
            // hold children, the second test wins and view1 is reused.
            if (view1.Children.Count > 0)
            {
                //visible - wire up for transition
                Panel.SetZIndex(view1, 1);
                Panel.SetZIndex(view2, 2);
                mainGrid = view2;
              

            }
            if (view2.Children.Count > 0)
            {
                //visible - wire up for transition
                Panel.SetZIndex(view2, 1);
                Panel.SetZIndex(view1, 2);
                mainGrid = view1;

            }
            if (mainGrid == null)
                mainGrid = view1;
            // Hidden while regions are added so a half-built layout is never seen; it is made
            // visible just before the fade.
            mainGrid.Visibility = Visibility.Hidden;

            // Throwing here is how an empty schedule reaches the splash screen through
            // ChangeToNextLayout's catch.
            if (layoutPath == "0.xlf" || String.IsNullOrEmpty(layoutPath))//no scheduled layout. not necessarily an error
            {
                throw new Exception("Default layout");
            }  
            //Load the layout Xml
            DateTime xlfLastModifiedTime;
            PlaylistTemplateDTO layout;
            try
            {
                // The file named by layoutPath in the library folder is parsed as JSON into
                // PlaylistTemplateDTO.
                using (StreamReader sr = new StreamReader(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + layoutPath))
                using (JsonReader reader = new JsonTextReader(sr))
                {
                    var serializer = new JsonSerializer();
                    layout = serializer.Deserialize<PlaylistTemplateDTO>(reader);
                }
                // The file's last write time reaches every region through
                // RegionOptions.LayoutModifiedDate.
                xlfLastModifiedTime = System.IO.File.GetLastWriteTime(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + layoutPath);
            }
            catch (Exception ex)
            {
                logger.LogError(string.Format("Could not find the layout file {0}: {1}", layoutPath, ex.Message));
                throw;
            }

            _layoutWidth = layout.width;
            _layoutHeight = layout.height;
            // Example: a 1280 by 720 layout on a 1920 by 1080 screen gives min(1.5, 1.5) = 1.5 and
            // fills the screen. A 1000 by 1000 layout gives min(1.92, 1.08) = 1.08 and becomes
            // 1080 by 1080 pixels.
            _scaleFactor = Math.Min(_clientSize.Width / _layoutWidth, _clientSize.Height / _layoutHeight);

            // Truncated to whole pixels; the canvas size set later uses the unrounded product.
            int targetResWidth = (int)(_layoutWidth * _scaleFactor); // doing in pixels to remove double floating point
            int targetResHeight = (int)(_layoutHeight * _scaleFactor); //ditto

            double difWidth;
            double difHeight;
            try
            {
                // Half the leftover margin on each axis. For the 1080 by 1080 example, difWidth is
                // (1920 - 1080) / 2 = 420 and difHeight is 0.
                difWidth = Math.Abs(_clientSize.Width - targetResWidth); //in  pixels
                difHeight = Math.Abs(_clientSize.Height - targetResHeight); //in pixels

                if (difWidth != 0)
                    difWidth /= 2;
                if (difHeight != 0)
                    difHeight /= 2;
            }
            catch
            {

                difWidth = 0;
                difHeight = 0;
            }
            _regions = new List<Region>();
            // A single RegionOptions instance holds the layout date and any fallback colour, and
            // is refilled for every region below.
            RegionOptions options = new RegionOptions();
            options.LayoutModifiedDate = xlfLastModifiedTime;
            //Set the background image
            this.Background = Brushes.Black;//By default set background to black - in case we dont have any canvas areas drawn
          

            try
            {
                mainGrid.Height = (_layoutHeight * _scaleFactor);
                mainGrid.Width = (_layoutWidth * _scaleFactor);

                // A non-empty BGcolor is parsed by BrushConverter, for example "#FF0000". A value
                // that cannot be parsed, or is not a solid colour, goes to the catch, which leaves
                // the canvas transparent and sets a black fallback colour in the options.
                // options.backgroundColor is set only on these fallback paths.
                if (layout.BGcolor != "")
                {
                    mainGrid.Background = (SolidColorBrush)new BrushConverter().ConvertFromString( layout.BGcolor);
                   
                }
                else
                {
                    mainGrid.Background = Brushes.Transparent;
                    options.backgroundColor = "#000000";
                }
            }
            catch (Exception ex)
            {
                mainGrid.Background = Brushes.Transparent;
                options.backgroundColor = "#000000";
            }
            string backgroundLocalFilePath;
            try
            {

                
                if (layout.BackgroundImage != null && !string.IsNullOrEmpty(layout.BackgroundImage))
                {

                    // Only the file name of BackgroundImage is kept and looked up in the library
                    // folder. It is used only if the required file manager lists that path;
                    // otherwise the colour set above stays.
                    backgroundLocalFilePath = Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\" + Path.GetFileName(layout.BackgroundImage);
                    //check the background is in the list of required files
                    if (_requiredFileManager.IsValidPath(backgroundLocalFilePath))
                    {

                        mainGrid.Height = (_layoutHeight * _scaleFactor);
                        mainGrid.Width = (_layoutWidth * _scaleFactor);
                        // Decoding runs off the UI thread, so the image can appear after the fade
                        // has begun.
                        GenerateBackgroundImage(new Uri(backgroundLocalFilePath), _layoutHeight * _scaleFactor, _layoutWidth * _scaleFactor);
                        
                    }
                }
            }
            catch (Exception ex)
            {
                this.Background = Brushes.Transparent;
                options.backgroundColor = "#000000";
                logger.LogException("MainForm - PrepareLayout-Unable to set background: " +ex.Message, ex);
                
            }

            // Opens the stat for this layout; the next schedule change closes and records it.
            _stat = new Stat();
            _stat.StatType = StatType.Layout;
            _stat.ScheduleID = _scheduleId;
            _stat.PlaylistID = _layoutId;
            _stat.FromDate = System.DateTime.Now;


            //create the regions
            foreach (ContentListRegionDTO cls in layout.ContentListRegions)
            {
                // Every region kind gets the same geometry: design values times the scale factor,
                // truncated. For left 100 at scale 1.5, left becomes 150 and backgroundLeft
                // becomes -150, the negated pixel offset. regionId is always "0".
                options.regionId = "0";
                options.width = (int)(cls.width * _scaleFactor);
                options.height = (int)(cls.height * _scaleFactor);
                options.left = (int)(cls.left * _scaleFactor);
                options.top = (int)(cls.top * _scaleFactor);
                options.scaleFactor = _scaleFactor;
                options.scheduleId = _scheduleId;
                options.layoutId = _layoutId;
                options.originalWidth = (int)cls.width;
                options.originalHeight = (int)cls.height;
                options.backgroundLeft = options.left * -1;
                options.backgroundTop = options.top * -1;
                // Content-list regions take the DTO's own content list; each kind below wraps its
                // single DTO in a one-item list.
                options.RegionContent = cls.contents;
                
                Region region = new Region(ref _requiredFileManager, ref  _appsettings, ref _statLog) ;

                // Every region's elapsed event goes to temp_DurationElapsedEvent, which moves on
                // only when all regions have expired.
                region.DurationElapsedEvent +=temp_DurationElapsedEvent;
                logger.LogInfoMessage("Created new region--MainForm - Prepare Layout");
                 // The shared options object is assigned here and refilled on the next pass, so
                 // every region is given the same instance.
                 region.regionOptions = options;
                _regions.Add(region);
                // Regions live on the hidden canvas. DestroyLayout later detaches their events but
                // leaves them there so they can take part in the cross-fade.
                mainGrid.Children.Add(region);
                logger.LogInfoMessage("Adding regio -MainForm - Prepare Layout");
            }

            // Text, date, time, data grid and data list regions follow the same pattern, each
            // carrying its one DTO.
            foreach (TextRegionDTO txt in layout.TextRegions)
            {
                options.regionId = "0";
                options.width = (int)(txt.width * _scaleFactor);
                options.height = (int)(txt.height * _scaleFactor);
                options.left = (int)(txt.left * _scaleFactor);
                options.top = (int)(txt.top * _scaleFactor);
                options.scheduleId = _scheduleId;
                options.layoutId = _layoutId;
                options.scaleFactor = _scaleFactor;
                options.originalWidth = (int)txt.width;
                options.originalHeight = (int)txt.height;
                options.backgroundLeft = options.left * -1;
                options.backgroundTop = options.top * -1;
                options.RegionContent = new List<TextRegionDTO> { txt };

                Region region = new Region(ref _requiredFileManager, ref  _appsettings, ref _statLog);

                region.DurationElapsedEvent += temp_DurationElapsedEvent;
                logger.LogInfoMessage("Created new region--MainForm - Prepare Layout");
                region.regionOptions = options;
                _regions.Add(region);
                mainGrid.Children.Add(region);
                logger.LogInfoMessage("Adding regio -MainForm - Prepare Layout");
            }

            foreach (DateRegionDTO dt in layout.DateRegions)
            {
                options.regionId = "0";
                options.width = (int)(dt.width * _scaleFactor);
                options.height = (int)(dt.height * _scaleFactor);
                options.left = (int)(dt.left * _scaleFactor);
                options.top = (int)(dt.top * _scaleFactor);
                options.scaleFactor = _scaleFactor;
                options.scheduleId = _scheduleId;
                options.layoutId = _layoutId;
                options.originalWidth = (int)dt.width;
                options.originalHeight = (int)dt.height;
                options.backgroundLeft = options.left * -1;
                options.backgroundTop = options.top * -1;
                options.RegionContent = new List<DateRegionDTO> { dt };

                Region region = new Region(ref _requiredFileManager, ref  _appsettings, ref _statLog);

                region.DurationElapsedEvent += temp_DurationElapsedEvent;
                logger.LogInfoMessage("Created new region--MainForm - Prepare Layout");
                region.regionOptions = options;
                _regions.Add(region);
                mainGrid.Children.Add(region);
                logger.LogInfoMessage("Adding regio -MainForm - Prepare Layout");
            }

            foreach (TimeRegionDTO tm in layout.TimeRegions)
            {
                options.regionId = "0";
                options.width = (int)(tm.width * _scaleFactor);
                options.height = (int)(tm.height * _scaleFactor);
                options.left = (int)(tm.left * _scaleFactor);
                options.top = (int)(tm.top * _scaleFactor);
                options.scaleFactor = _scaleFactor;
                options.scheduleId = _scheduleId;
                options.layoutId = _layoutId;
                options.originalWidth = (int)tm.width;
                options.originalHeight = (int)tm.height;
                options.backgroundLeft = options.left * -1;
                options.backgroundTop = options.top * -1;
                options.RegionContent = new List<TimeRegionDTO> { tm };

                Region region = new Region(ref _requiredFileManager, ref  _appsettings, ref _statLog);

                region.DurationElapsedEvent += temp_DurationElapsedEvent;
                logger.LogInfoMessage("Created new region--MainForm - Prepare Layout");
                region.regionOptions = options;
                _regions.Add(region);
                mainGrid.Children.Add(region);
                logger.LogInfoMessage("Adding regio -MainForm - Prepare Layout");
            }

            foreach (DataGridRegionDTO dtg in layout.DataGridRegions)
            {
                options.regionId = "0";
                options.width = (int)(dtg.width * _scaleFactor);
                options.height = (int)(dtg.height * _scaleFactor);
                options.left = (int)(dtg.left * _scaleFactor);
                options.top = (int)(dtg.top * _scaleFactor);
                options.scaleFactor = _scaleFactor;
                options.scheduleId = _scheduleId;
                options.layoutId = _layoutId;
                options.originalWidth = (int)dtg.width;
                options.originalHeight = (int)dtg.height;
                options.backgroundLeft = options.left * -1;
                options.backgroundTop = options.top * -1;
                options.RegionContent = new List<DataGridRegionDTO> { dtg };

                Region region = new Region(ref _requiredFileManager, ref  _appsettings, ref _statLog);

                region.DurationElapsedEvent += temp_DurationElapsedEvent;
                logger.LogInfoMessage("Created new region--MainForm - Prepare Layout");
                region.regionOptions = options;
                _regions.Add(region);
                mainGrid.Children.Add(region);
                logger.LogInfoMessage("Adding regio -MainForm - Prepare Layout");
            }
            foreach (DataListRegionDTO txt in layout.DataListRegions)
            {
                options.regionId = "0";
                options.width = (int)(txt.width * _scaleFactor);
                options.height = (int)(txt.height * _scaleFactor);
                options.left = (int)(txt.left * _scaleFactor);
                options.top = (int)(txt.top * _scaleFactor);
                options.scaleFactor = _scaleFactor;
                options.scheduleId = _scheduleId;
                options.layoutId = _layoutId;
                options.originalWidth = (int)txt.width;
                options.originalHeight = (int)txt.height;
                options.backgroundLeft = options.left * -1;
                options.backgroundTop = options.top * -1;
                options.RegionContent = new List<DataListRegionDTO> { txt };

                Region region = new Region(ref _requiredFileManager, ref  _appsettings, ref _statLog);

                region.DurationElapsedEvent += temp_DurationElapsedEvent;
                logger.LogInfoMessage("Created new region--MainForm - Prepare Layout");
                region.regionOptions = options;
                _regions.Add(region);
                mainGrid.Children.Add(region);
                logger.LogInfoMessage("Adding regio -MainForm - Prepare Layout");
            }
            // UpdateLayout forces measure and arrange while the canvas is hidden, so it is fully
            // laid out when it becomes visible and fades in.
            this.UpdateLayout();
            mainGrid.Visibility = Visibility.Visible;
            AnimateContent();
        }
        /// <summary>
        /// Only detaches the elapsed handler and drops the list. The Region controls stay on their
        /// canvas until the cross-fade or the failure path clears it, and their later events no
        /// longer reach this window.
        /// </summary>
        private void DestroyLayout()
        {          
            if (_regions == null)
                return;

            
                foreach (Region r in _regions)
                {

                    r.DurationElapsedEvent -= temp_DurationElapsedEvent;

                }         
            this.UpdateLayout();
            _regions.Clear();
            _regions = null;
        }

        /// <summary>
        /// Decodes the image on a pool thread at the target pixel size and freezes it so the UI
        /// thread can use it, then posts the brush assignment through the dispatcher. The lambda
        /// reads mainGrid when it runs, so the brush goes to whichever canvas is current at that
        /// moment.
        /// </summary>
        public void GenerateBackgroundImage(Uri image, double height, double width)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.UriSource = image;
                    bitmapImage.DecodePixelHeight = (int)height;
                    bitmapImage.DecodePixelWidth = (int)width;
                    bitmapImage.EndInit();
                    bitmapImage.Freeze();

                    this.Dispatcher.BeginInvoke(new Action(() => { this.mainGrid.Background = new ImageBrush(bitmapImage); }));
                }
                catch (Exception ex)
                {
                    // This runs on a pool thread, where an exception would end the program.
                    logger.LogException("MainForm - GenerateBackgroundImage-Unable to load the background: " + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// Called each time a region's duration elapses. It moves on only when every region of the
        /// current layout reports hasExpired; any region still running keeps the layout. Example:
        /// with three regions, an event that finds one still running does nothing. An event that
        /// finds all three expired marks each with setLayoutExpired, sets _changingLayout and asks
        /// the worker for the next layout.
        /// </summary>
        void temp_DurationElapsedEvent()
        {
            logger.LogInfoMessage("Region Elapsed--MainForm - DurationElapsedEvent");
            if (_changingLayout)
            { 
                //dont call next layout if we are already doing it foolish region finished on elapsed on its own schedule after we have already called next layout
            //do nothing - we are changing schedule 
            }
            else
            {

                bool k = true;

                if (_regions != null)
                {
                    foreach (Region r in _regions)
                    {
                        if (!r.hasExpired())
                        {

                            k = false;
                            break;

                        }
                    }
                    if (k)
                    {

                        foreach (Region r in _regions)
                        {
                            r.setLayoutExpired();
                        }

                        // Set before NextLayout so later elapsed events are ignored until
                        // ChangeToNextLayout clears the flag.
                        _changingLayout = true;
                            logger.LogInfoMessage("Region Expired - Next Region.-- MainForm - DurationElapsedEvent");
                        _appWorker.NextLayout();

                    }

                }
            }
        }

        /// <summary>
        /// Sets the window background rather than a canvas, so it shows once both canvases are
        /// transparent. A SplashOverride setting is resolved against the window's base URI and
        /// decoded at screen size; if that fails, the built-in image is used.
        /// </summary>
        private void ShowSplashScreen()
        {
            if (!string.IsNullOrEmpty(Teldetia.Client.Properties.Settings.Default.SplashOverride))
            {
                try
                {
                    var imageUri = new Uri(BaseUriHelper.GetBaseUri(this), Teldetia.Client.Properties.Settings.Default.SplashOverride);
                    var bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.UriSource = imageUri;
                    bitmap.DecodePixelHeight = (int)SystemParameters.PrimaryScreenHeight;
                    bitmap.DecodePixelWidth = (int)SystemParameters.PrimaryScreenWidth;
                    bitmap.EndInit();
                    bitmap.Freeze();

                    this.Background = new System.Windows.Media.ImageBrush(bitmap);
                }
                catch (Exception ex)
                {
                    logger.LogError(string.Format("ShowSplashScreen -Unable to load user splash screen :-{0}", ex.Message));
                    ShowDefaultSplashScreen();
                }

            }
            else
            {
                    ShowDefaultSplashScreen();

            }

        }

        /// <summary>
        /// The embedded splash resource is a System.Drawing bitmap, so it is re-encoded as PNG into
        /// memory and loaded from there. The stream is rewound because Save leaves its position at
        /// the end. A failure is only logged and leaves the background as it was.
        /// </summary>
        private void ShowDefaultSplashScreen()
        {   try
        {
            var iStream = Teldetia.Client.Properties.Resources.splash_screen;
                MemoryStream memoStream = new MemoryStream();
                iStream.Save(memoStream, System.Drawing.Imaging.ImageFormat.Png);
                memoStream.Position = 0;
              var bitmap = new BitmapImage();
              bitmap.BeginInit();
              bitmap.StreamSource = memoStream;
              bitmap.DecodePixelHeight = (int)SystemParameters.PrimaryScreenHeight;
              bitmap.DecodePixelWidth = (int)SystemParameters.PrimaryScreenWidth;
              bitmap.EndInit();
              bitmap.Freeze();
              this.Background = new System.Windows.Media.ImageBrush(bitmap);
              return;
              }
            catch(Exception ex){
            logger.LogError(string.Format("Failed Showing Splash Screen: {0}", ex.Message));
                    
                    }
        
        }
        //timer so we try and show a Layout in 10 seconds
        private void splashScreenTimer_Tick(object sender, EventArgs e)
        {
            // Detaches and stops the timer so this retry fires once; ChangeToNextLayout later
            // stops it again and clears the field.
            DispatcherTimer theTimer = (DispatcherTimer)sender;
            // Stop the timer from ticking again
            theTimer.Tick -= new EventHandler(splashScreenTimer_Tick);
            theTimer.Stop();
            theTimer = null;
            _appWorker.NextLayout();

        }

        /// <summary>
        /// Stops the worker, saves the required-file list and flushes pending stats, then ends the
        /// process at once with exit code 1 through Environment.Exit.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            _appWorker.Stop();
            _requiredFileManager.WriteRequiredFiles();
            if (_statLog != null)
                _statLog.Flush();
            Environment.Exit(1);
        }

        /// <summary>
        /// Creates the library folder, its Status subfolder and the AppData TeldeTia folder if any
        /// is missing, then shows the splash until the first layout arrives.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            logger.LogInfoMessage("MainForm - Windows Loaded");
            
            if(!Directory.Exists(Teldetia.Client.Properties.Settings.Default.LibraryPath))
            {     
                Directory.CreateDirectory(Teldetia.Client.Properties.Settings.Default.LibraryPath);
            }
            if (!Directory.Exists(Teldetia.Client.Properties.Settings.Default.LibraryPath+ "\\Status"))
            {
                Directory.CreateDirectory(Teldetia.Client.Properties.Settings.Default.LibraryPath + "\\Status");
            }
            if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia"))
            {
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TeldeTia");
            }

            ShowSplashScreen();
            logger.LogInfoMessage("MainForm - Splashscreen Loaded");
        }

        /// <summary>
        /// Fades the new canvas from transparent to opaque over two seconds with a cubic ease-in.
        /// FillBehavior.Stop releases the animated value at the end, so animation_Completed sets
        /// Opacity to 1 itself.
        /// </summary>
        private void AnimateContent()
        {

            CubicEase easing = new CubicEase();
            easing.EasingMode = EasingMode.EaseIn;
            DoubleAnimation fade = new DoubleAnimation()
            {
                From = 0, //as soon as the layout is drawn it is set to visible.
                To = 1, //desired opacity
                BeginTime =TimeSpan.FromSeconds(0),
                
                Duration = TimeSpan.FromSeconds(2), //animation length
                FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop,
                EasingFunction = easing
            };
            fade.Completed += new EventHandler(animation_Completed);
            this.mainGrid.BeginAnimation(UIElement.OpacityProperty, fade);
        }

        /// <summary>
        /// The canvas that is not mainGrid holds the previous layout. It is emptied and made
        /// transparent once the new one is fully opaque, which also makes it the spare for
        /// PrepareLayout's next choice. A forced full collection then reclaims the discarded
        /// regions and images.
        /// </summary>
        void animation_Completed(object sender, EventArgs e)
        {
            if (mainGrid != null)
                mainGrid.Opacity = 1;
            Canvas hidden;
            if (mainGrid == view1)
                hidden = view2;
            else
                hidden = view1;

            hidden.Children.Clear();
            hidden.Background = Brushes.Transparent;
            hidden = null;
            this.UpdateLayout();
            //empty queue
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

        }

        /// <summary>
        /// Up or Down toggles the info window. The main window gives up Topmost while the info
        /// window shows, so that window can appear in front, and takes it back when the info window
        /// is hidden.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {

                case Key.Up:
                case Key.Down:
                    if (_clientInfoForm.Visibility == System.Windows.Visibility.Visible)
                    {
                        this.Topmost = true;
                        _clientInfoForm.Hide();
                    }
                    else
                    {
                        this.Topmost = false;
                        _clientInfoForm.Show();
                    }
                    break;

            }
        }    

        private void mainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Any mouse movement sends the cursor back off screen.
        /// </summary>
        private void mainGrid_MouseMove(object sender, MouseEventArgs e)
        {
            
            SetCursorPos(-100, -100);
        }
        #endregion
    }
}
