/*
 * Turns a GDI+ bitmap into a WPF BitmapSource by encoding it as BMP into memory and decoding it
 * again with BitmapImage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace CalvaBex.Converters
{
    public static class BitmapToBitmapSourceConverter
    {
        public static BitmapSource Convert(Bitmap bitmap)
        {
            if (bitmap == null) return null;

            using (var memoryStream = new MemoryStream())
            {
                bitmap.Save(memoryStream, ImageFormat.Bmp);
                memoryStream.Position = 0;

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                // OnLoad decodes the whole image during EndInit, so the image stays valid after
                // the stream is disposed.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.StreamSource = memoryStream;
                bitmapImage.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                bitmapImage.Freeze();

                return bitmapImage;
            }
        }
    }
}
