// Stand-in for CachedImage (not served by the package registry): only the members this program calls.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace CachedImage
{
    public static class FileCache
    {
        public enum CacheMode
        {
            /// <summary>No folder of our own: every hit downloads (the system's web cache may serve it).</summary>
            WinINet,

            /// <summary>Each URL is downloaded once into AppCacheDirectory and read from there afterwards.</summary>
            Folder
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public static CacheMode AppCacheMode { get; set; } = CacheMode.WinINet;

        public static string AppCacheDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CachedImage");

        /// <summary>The content of the URL; a file URL (a local path) is read directly.</summary>
        public static async Task<MemoryStream> HitAsync(Uri url)
        {
            if (url.IsFile)
            {
                return new MemoryStream(await File.ReadAllBytesAsync(url.LocalPath).ConfigureAwait(false));
            }

            if (AppCacheMode != CacheMode.Folder)
            {
                return new MemoryStream(await Client.GetByteArrayAsync(url).ConfigureAwait(false));
            }

            var hash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(url.AbsoluteUri)));
            var path = Path.Combine(AppCacheDirectory, hash);
            if (File.Exists(path))
            {
                return new MemoryStream(await File.ReadAllBytesAsync(path).ConfigureAwait(false));
            }

            var bytes = await Client.GetByteArrayAsync(url).ConfigureAwait(false);
            Directory.CreateDirectory(AppCacheDirectory);

            // Written aside and moved in, so a half-written file is never served.
            var partial = path + "." + Guid.NewGuid().ToString("N") + ".part";
            await File.WriteAllBytesAsync(partial, bytes).ConfigureAwait(false);
            File.Move(partial, path, true);
            return new MemoryStream(bytes);
        }
    }
}
