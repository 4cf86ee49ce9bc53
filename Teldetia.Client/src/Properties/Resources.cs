using System.Drawing;

namespace Teldetia.Client.Properties
{
    /// <summary>
    /// Stand-in for the player's resources: the splash screen art is not part of this source, so
    /// splash_screen is a blank (black) placeholder picture.
    /// </summary>
    internal static class Resources
    {
        internal static Bitmap splash_screen
        {
            get
            {
                Bitmap bitmap = new Bitmap(16, 9);
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    g.Clear(Color.Black);
                }
                return bitmap;
            }
        }
    }
}
