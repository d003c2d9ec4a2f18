// Stand-in for CachedImage (not served by the package registry): only the members this program calls.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace CachedImage
{
    /// <summary>An Image whose source is loaded from ImageUrl (a URL or a local path) through FileCache.</summary>
    public class Image : System.Windows.Controls.Image
    {
        public static readonly DependencyProperty ImageUrlProperty = DependencyProperty.Register(
            nameof(ImageUrl), typeof(string), typeof(Image), new PropertyMetadata(null, OnImageUrlChanged));

        public string ImageUrl { get => (string)GetValue(ImageUrlProperty); set => SetValue(ImageUrlProperty, value); }

        private static async void OnImageUrlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (Image)d;
            var url = e.NewValue as string;
            image.Source = null;
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            try
            {
                // A local path is read as it is ('#' or '%' in a file name would not survive a Uri).
                // Property changes arrive on the UI thread, so the code after the await runs there too.
                var stream = Path.IsPathFullyQualified(url)
                    ? new MemoryStream(await File.ReadAllBytesAsync(url))
                    : await FileCache.HitAsync(new Uri(url, UriKind.Absolute));
                if (image.ImageUrl != url)
                {
                    return;
                }

                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                image.Source = bitmap;
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"Image {url} could not be loaded: {ex.Message}");
            }
        }
    }
}
