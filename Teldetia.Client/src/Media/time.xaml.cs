/*
 * Shows a clock in its region. The control is its own data context, and a dispatcher timer
 * rewrites CurrentDateAndTime every half second from the current time, then raises PropertyChanged
 * so the bound text refreshes. The constructor picks the format once from a one-letter option
 * code, and font settings go straight onto text1.
 */
using Teldetia.Client.Models;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using FontStyle = Teldetia.Client.Models.FontStyle;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Summary description for Time.
    /// </summary>
    public partial class Time : BaseMedia, INotifyPropertyChanged
    {
        #region Fields

        private DispatcherTimer dayTimer;
        public string CurrentDateAndTime { get; set; }
        public string format { get; set; }

        #endregion
        #region Constructor

        public Time(RegionOptions option)
          : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();

            // bind to own properties
            this.DataContext = this;

            // create clock
            dayTimer = new DispatcherTimer();
            // Ticking every 500 ms means a displayed second changes at most about half a second
            // after the real one.
            dayTimer.Interval = TimeSpan.FromMilliseconds(500);
            dayTimer.Tick += new EventHandler(dayTimer_Tick);


            // set the clock format
            switch (option.format)
            {
                case "a":
                    format = "h:mm tt";
                    break;
                case "b":
                    format = "h:mm:ss tt";
                    break;
                case "c":
                    format = "HH:mm";
                    break;
                case "d":
                    format = "HH:mm:ss";
                    break;
                default:
                    format = "h:mm tt";
                    break;
            }
            
            CurrentDateAndTime = System.DateTime.Now.ToString(format);

            //---start timer
            dayTimer.Start();
            
            setFontStyle(option);

             Height = option.height;
             Width = option.width;

            text1.FontSize = option.font_size;
            text1.FontFamily = new System.Windows.Media.FontFamily(option.font_family);
            text1.Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter()).ConvertFromString(option.font_color);
            
            text1.Height = option.height;
            text1.Width = option.width;

          }
        #endregion
        /// <summary>
        /// Applies weight, style and underline directly to text1; Bold touches only the weight and
        /// Italic only the style, and an unknown value resets both.
        /// </summary>
        private void setFontStyle(RegionOptions option)
        {
            switch(option.Fstyle)
            {
                case FontStyle.Normal:
                    text1.FontStyle = System.Windows.FontStyles.Normal;
                    break;

                case FontStyle.Bold:
                    text1.FontWeight = FontWeights.Bold;
                    break;

                case FontStyle.Italic:
                    text1.FontStyle = System.Windows.FontStyles.Italic;
                    break;

                case FontStyle.BoldItalic:
                    text1.FontWeight = FontWeights.Bold;
                    text1.FontStyle = System.Windows.FontStyles.Italic;
                    break;

                default:
                    text1.FontStyle = System.Windows.FontStyles.Normal;
                    text1.FontWeight = FontWeights.Normal;
                    break;
            }

            switch (option.Lstyle)
            {
                case FontLineStyle.Normal:
                    break;

                case FontLineStyle.Underline:
                    text1.TextDecorations = TextDecorations.Underline;
                    break;

                default:
                    break;
            }
        }
        //---update the current time
        private void dayTimer_Tick(object sender, EventArgs e)
        {
            CurrentDateAndTime = System.DateTime.Now.ToString(format);
            PropertyChanged(this, new PropertyChangedEventArgs("CurrentDateAndTime"));
        }
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the clock when the control leaves the tree; the timer object is kept, so clear
            // can run the same steps again without harm.
            if (dayTimer != null)
            {
                dayTimer.Tick -= dayTimer_Tick;
                dayTimer.Stop();
            }
        }
        /// <summary>
        /// Same teardown as Media_Unloaded followed by base cleanup; stopping a timer that is
        /// already stopped, or removing a handler that is absent, has no effect.
        /// </summary>
        public override void clear()
        {
            if (dayTimer != null)
            {
                dayTimer.Tick -= dayTimer_Tick;
                dayTimer.Stop();
            }
            base.clear();
        }

        /// <summary>
        /// Starts with an empty handler, so dayTimer_Tick can raise it with no subscriber attached
        /// and without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }

}
