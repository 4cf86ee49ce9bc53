/*
 * Shows the current local date in a region, formatted by one of the letter codes in option.format,
 * and refreshes it every 15 minutes. The constructor picks a format string and makes the control
 * its own DataContext, so bindings on CurrentDateAndTime resolve against it. It also styles text1
 * from the region's font settings. dayTimer_Tick reformats DateTime.Now and raises PropertyChanged
 * itself, because the property setter raises nothing. clear or the Unloaded handler stops the
 * timer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Teldetia.Client;
using Teldetia.Client.Models;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for Date.xaml
    /// </summary>
    public partial class Date : BaseMedia, INotifyPropertyChanged
    {
        private DispatcherTimer dayTimer;
        private string _CurrentDateAndTime;
        private string _format;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Setting this property raises no change notification; code that updates it must raise
        /// PropertyChanged, as dayTimer_Tick does.
        /// </summary>
        public string CurrentDateAndTime
        {
            get { return _CurrentDateAndTime; }
            set { _CurrentDateAndTime = value; }
        }
        public string format
        {
            get { return this._format; }
            set { this._format = value; }
        }
        #region constructors
        public Date(RegionOptions option)
            : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();
            this.DataContext = this;
            dayTimer = new DispatcherTimer();
            // With a 15-minute refresh, a new day shows up at most 15 minutes after midnight.
            dayTimer.Interval = TimeSpan.FromMinutes(15);
            dayTimer.Tick += new EventHandler(dayTimer_Tick);
            // Maps the format letter to a custom .NET date pattern: MMMM is the full month name,
            // MMM the abbreviated name, M the month number without a leading zero, dd the
            // two-digit day and yyyy the four-digit year. Month names follow the current culture,
            // and any letter not listed uses "MMMM dd, yyyy".
            switch (option.format)
            {
                case "a":
                    this.format = "MMMM dd yyyy";
                    break;
                case "b":
                    this.format = "MMMM dd";
                    break;
                case "c":
                    this.format = "dd MMM yyyy";
                    break;
                case "d":
                    this.format = "M dd yyyy";
                    break;
                case "e":
                    this.format = "dd MMMM yyyy";
                    break;
                case "f":
                    this.format = "dd MMMM";
                    break;
                case "g":
                    this.format = "dd M yyyy";
                    break;
                case "h":
                    this.format = "yyyy dd MMMM";
                    break;
                case "i":
                    this.format = "yyyy dd MMMM";
                    break;
                default:
                    this.format = "MMMM dd, yyyy";
                    break;
            }
            // The first value is set here, since the timer's first tick comes only after 15
            // minutes.
            CurrentDateAndTime = DateTime.Now.ToString(this.format);
            dayTimer.Start();
            this.Height = option.height;
            this.Width = option.width;
            
            this.text1.FontSize = option.font_size;
            text1.FontFamily = new FontFamily(option.font_family);
            // font_color goes through BrushConverter, so it must be a string WPF can parse as a
            // brush.
            text1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(option.font_color);
            text1.Height = option.height;
            text1.Width = option.width;
            setFontStyle(option);
        }

        #endregion

        /// <summary>
        /// Bold sets only the weight and Italic only the style; Normal sets only the style, and
        /// unknown values reset both. Underline is the only line style applied.
        /// </summary>
        private void setFontStyle(RegionOptions option)
        {
            switch (option.Fstyle)
            {
                case Models.FontStyle.Normal:
                    this.text1.FontStyle = FontStyles.Normal;
                    break;
                case Models.FontStyle.Bold:
                    this.text1.FontWeight = FontWeights.Bold;
                    break;
                case Models.FontStyle.Italic:
                    this.text1.FontStyle = FontStyles.Italic;
                    break;
                case Models.FontStyle.BoldItalic:
                    this.text1.FontWeight = FontWeights.Bold;
                    this.text1.FontStyle = FontStyles.Italic;
                    break;
                default:
                    this.text1.FontStyle = FontStyles.Normal;
                    this.text1.FontWeight = FontWeights.Normal;
                    break;
            }
            FontLineStyle lstyle = option.Lstyle;
            if (lstyle == FontLineStyle.Underline)
            {
                this.text1.TextDecorations = TextDecorations.Underline;
            }
        }

        #region events

        private void dayTimer_Tick(object sender, EventArgs e)
        {
            CurrentDateAndTime = DateTime.Now.ToString(this.format);
            // Raising the event with the property name makes bindings on CurrentDateAndTime read
            // the new value.
            PropertyChanged(this, new PropertyChangedEventArgs("CurrentDateAndTime"));
        }
        /// <summary>
        /// Stops and releases the timer when the control unloads; clear does the same, and the null
        /// check makes the second call do nothing.
        /// </summary>
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
            if (dayTimer != null)
            {
                dayTimer.Tick -= new EventHandler(dayTimer_Tick);
                dayTimer.Stop();
                dayTimer = null;
            }
        }
        #endregion

        public override void clear()
        {
            if (dayTimer != null)
            {
                dayTimer.Tick -= new EventHandler(dayTimer_Tick);
                dayTimer.Stop();
                dayTimer = null;
            }

            base.clear();
        }


       
    }
}
