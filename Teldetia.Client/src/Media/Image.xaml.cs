/*
 * Shows one image file, given by option.uri, scaled to the region. The file is loaded only when
 * the RequiredFileManager accepts the path, and any load error is swallowed, leaving the control
 * blank.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Data.SqlClient;
using System.Windows.Media.Imaging;
using Teldetia.Client;
using Teldetia.Client.Managers;
using Teldetia.Client.Models;

namespace Teldetia.Client.Media
{
    /// <summary>
    /// Interaction logic for Image.xaml
    /// </summary>
    public partial class Image : BaseMedia
    {
        string _filePath;
        RequiredFileManager _requiredFileManager;
        #region Constructors
        public Image(RegionOptions option, RequiredFileManager requiredFileManager)
            : base(option.width, option.height, option.top, option.left)
        {
            InitializeComponent();
            this.Height = option.height;
            this.Width = option.width;
            _filePath = option.uri;
            _requiredFileManager = requiredFileManager;
            // A path the manager doesn't accept leaves image1 with no source.
            if (!_requiredFileManager.IsValidPath(_filePath)) return;
            try
            {
                var bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(_filePath, UriKind.Absolute);
                // IgnoreImageCache rereads the file instead of reusing a cached bitmap for the
                // same URI, and OnLoad reads it fully at EndInit so the file isn't kept open.
                bi.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                bi.CacheOption = BitmapCacheOption.OnLoad;
                // Setting both decode sizes decodes straight to the region's pixel size, without
                // keeping the aspect ratio.
                bi.DecodePixelHeight = (int)this.Height;
                bi.DecodePixelWidth = (int)this.Width;
                bi.EndInit();
                RenderOptions.SetBitmapScalingMode(bi, BitmapScalingMode.LowQuality);
                image1.Source = bi;
                bi.Freeze();
            }
            catch (Exception)
            {
            }
        }
        #endregion
       
        /// <summary>
        /// Drops the image reference and removes the container's children before the base class
        /// clears.
        /// </summary>
        public override void clear()
        {
            this.image1 = null;
            this.imageContainer.Children.Clear();
            base.clear();
        }

        private void BaseMedia_Unloaded(object sender, RoutedEventArgs e)
        {
            this.image1 = null;
        }
    }
}
