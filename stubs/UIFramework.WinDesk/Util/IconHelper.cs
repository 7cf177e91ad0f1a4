// Stands in for the UI framework the program is built on: turning icons into WPF images.
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace UIFramework.WinDesk.Util
{
    public static class IconHelper
    {
        /// <summary>
        /// Returns the icon as a frozen WPF image, or null when there is no icon.
        /// </summary>
        public static ImageSource GetIconAsImageSource(Icon icon)
        {
            if (icon == null)
            {
                return null;
            }

            BitmapSource image = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            image.Freeze();
            return image;
        }
    }
}
