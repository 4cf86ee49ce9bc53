/*
 * A scrolling-text media element. The constructor sizes the control and its canvas from
 * RegionOptions and applies font style, size, family and colour to the marquee text block.
 * RenderMedia then sets the text, measures its width and starts an endlessly repeating storyboard
 * that moves the block across the canvas. Right-aligned options animate Canvas.Right instead of
 * Canvas.Left, reversing the direction. Each pass takes the primary screen width plus the text
 * width divided by 100 seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Teldetia.Client.Models;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for TextScroll.xaml
    /// </summary>
    public partial class TextScroll : BaseMedia
    {
        RegionOptions _option;
        DoubleAnimation doubleAnimation = new DoubleAnimation();
        Storyboard _storyBoard = new Storyboard();
        /// <summary>
        /// Set to false only when TextAlignment is rightAlign; every other alignment scrolls
        /// through Canvas.Left.
        /// </summary>
        bool isLeftDirection = true;

        public TextScroll(RegionOptions option) : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();
            this.Height = option.height;
            this.Width = option.width;
            canMain.Width = option.width;
            canMain.Height = option.height;
            _option = option;
            init();
        }

        /// <summary>
        /// Any failure, such as an unrecognised colour string or a null font family, is swallowed,
        /// and the settings after the failing line stay unapplied.
        /// </summary>
        private void init()
        {
            try
            {
                if (_option.TextAlignment == FontAlignment.rightAlign)
                    isLeftDirection = false;
                // Bold sets only FontWeight and Italic sets only FontStyle, so the other property
                // keeps the text block's default; the default branch resets both.
                switch (_option.Fstyle)
                {
                    case Models.FontStyle.Normal:
                        this.tbmarquee.FontStyle = System.Windows.FontStyles.Normal;
                        break;
                    case Models.FontStyle.Bold:
                        this.tbmarquee.FontWeight = FontWeights.Bold;
                        break;
                    case Models.FontStyle.Italic:
                        this.tbmarquee.FontStyle = System.Windows.FontStyles.Italic;
                        break;
                    case Models.FontStyle.BoldItalic:
                        this.tbmarquee.FontWeight = System.Windows.FontWeights.Bold;
                        this.tbmarquee.FontStyle = System.Windows.FontStyles.Italic;
                        break;
                    default:
                        this.tbmarquee.FontStyle = System.Windows.FontStyles.Normal;
                        this.tbmarquee.FontWeight = FontWeights.Normal;
                        break;
                }
                // Scales the font size, e.g. font_size 20 with scaleFactor 1.5 gives 30.
                tbmarquee.FontSize = _option.font_size * _option.scaleFactor;
                tbmarquee.FontFamily = new System.Windows.Media.FontFamily(_option.font_family);
                tbmarquee.Foreground =
            (SolidColorBrush)new BrushConverter().ConvertFromString(_option.font_color);
            }
            catch
            {

            }

        }
        /// <summary>
        /// Relies on init having applied the font, so MeasureString sees the final typeface. The
        /// text block is animated from the control width to minus its own width, so it starts just
        /// outside one edge and ends fully past the other.
        /// </summary>
        public override void RenderMedia()
        {
            this.tbmarquee.Text = _option.text;
            this.tbmarquee.Width = MeasureString(_option.text).Width;
            doubleAnimation.From = this.Width;
            doubleAnimation.To = -(this.tbmarquee.Width);
            doubleAnimation.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
            double i_width = SystemParameters.PrimaryScreenWidth;
            double animation_speed = 100;//in pixel/second
            // Example: on a 1920-pixel primary screen with 480-pixel text, one pass lasts (1920 +
            // 480) / 100 = 24 seconds. The travel distance is the control width plus the text
            // width, so the text moves at 100 px/s only when the control is as wide as the screen.
            var seconds = Math.Abs(i_width + tbmarquee.Width) / animation_speed;//in seconds
            doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(seconds));
            if (isLeftDirection)
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimation, new System.Windows.PropertyPath("(Canvas.Left)"));
            else
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(doubleAnimation, new System.Windows.PropertyPath("(Canvas.Right)"));
            _storyBoard.Children.Add(doubleAnimation);
            // Begin with tbmarquee as the containing object targets the animation at the text
            // block; true keeps the storyboard controllable for later pause or stop calls.
            _storyBoard.Begin(this.tbmarquee, true);
            base.RenderMedia();

        }
        #region measure string

        /// <summary>
        /// Builds FormattedText from the text block's current typeface, size and brush in Ideal
        /// mode. This gives the unwrapped width and height of the string in device-independent
        /// pixels.
        /// </summary>
        private Size MeasureString(string candidate)
        {

            var formattedText = new FormattedText(
                                    candidate,
                                    System.Globalization.CultureInfo.CurrentCulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface(this.tbmarquee.FontFamily, this.tbmarquee.FontStyle, this.tbmarquee.FontWeight, this.tbmarquee.FontStretch),
                                    this.tbmarquee.FontSize,
                                    this.tbmarquee.Foreground, new NumberSubstitution(), TextFormattingMode.Ideal);

            return new Size(formattedText.Width, formattedText.Height);
        }

        #endregion
        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
