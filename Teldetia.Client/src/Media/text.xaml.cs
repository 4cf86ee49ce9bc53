/*
 * Shows a fixed text in its region. The constructor sizes the region and sets font size, family
 * and colour on text1 from the options. setFontStyle adds weight and style to text1 and builds a
 * wrapping block that holds the text, underlined when asked, which becomes text1's content.
 */
using Teldetia.Client.Models;
using System.Windows;
using System.Windows.Controls;
using FontStyle = Teldetia.Client.Models.FontStyle;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Klasa za prikaz teksta
    /// </summary>
    public partial class Text : BaseMedia
    {
        #region Constructor

        /// <summary>
        /// Constructor for class
        /// </summary>
        /// <param name="option">Options pased from xml</param>
        public Text(RegionOptions option)
          : base( option.width, option.height, option.top, option.left)
        {

            InitializeComponent();
            Height = option.height;
            Width = option.width;
            text1.FontSize = option.font_size;
            text1.FontFamily = new System.Windows.Media.FontFamily(option.font_family);
            text1.Foreground = (System.Windows.Media.Brush)(new System.Windows.Media.BrushConverter()).ConvertFromString(option.font_color);

            setFontStyle(option);

            // The inner block takes its font size, family, colour, weight and style from text1
            // through WPF property inheritance; only the underline is set on the block itself.
            text1.Content = setFontStyle(option);
            text1.Height = option.height;
            text1.Width = option.width;
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Bold sets only the weight and Italic only the style; any value outside the four named
        /// cases resets both to normal.
        /// </summary>
        private TextBlock setFontStyle(RegionOptions option)
        {
            switch (option.Fstyle)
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

            TextBlock testText1 = new TextBlock();

            // Wrapping keeps long text within the region width instead of running it past the edge
            // on one line.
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
        #endregion

        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
