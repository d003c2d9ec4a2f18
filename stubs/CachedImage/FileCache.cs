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
            /// <summary>Each URL is downloaded once into AppCacheDirectory and read from there afterwards.</summary>
            Folder
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };

        public static CacheMode AppCacheMode { get; set; }

        public static string AppCacheDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CachedImage");

        /// <summary>The content of the URL.</summary>
        public static async Task<MemoryStream> HitAsync(Uri url)
        {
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
