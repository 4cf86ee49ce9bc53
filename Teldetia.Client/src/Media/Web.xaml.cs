/*
 * Shows a web page inside a media region: the constructor sizes a browser control to the region's
 * width and height, pins it to the top-left corner and loads the region's uri, and unloading the
 * media disposes that browser.
 */
using Teldetia.Client.Models;
using System.Windows;
using System.Windows.Controls;

namespace Teldetia.Client.Media
{
    public partial class Web : BaseMedia
    {
        private string pageUrl { get; set; }
        public Web(RegionOptions option) : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();
            MainBrowser.Height = option.height;
            // A zero margin with top-left alignment keeps the browser exactly over the region's
            // area.
            MainBrowser.Margin = new Thickness
            {
                Bottom = 0,
                Left = 0,
                Right = 0,
                Top = 0
            };
            MainBrowser.HorizontalAlignment = HorizontalAlignment.Left;
            MainBrowser.VerticalAlignment = VerticalAlignment.Top;
            MainBrowser.Width = option.width;
            MainBrowser.AllowDrop = false;

            MainBrowser.Navigate(option.uri);
            this.pageUrl = option.uri;
        }

        private void wbMain_Navigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {

        }

        private void Media_Unloaded(object sender, RoutedEventArgs e)
        {
            MainBrowser.Dispose();
        }
    }
}
