// Stands in for FFImageLoading (core): the image service's configuration, and preloading an image
// from a URL into the image cache folder (image-cache in the app's data folder).
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using FFImageLoading.Config;
using StandIns;

namespace FFImageLoading.Config
{
    public class Configuration
    {
        public bool FadeAnimationEnabled { get; set; } = true;
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();
        public Configuration Config { get; private set; } = new Configuration();
        public void Initialize(Configuration configuration) => Config = configuration;
        public TaskParameter LoadUrl(string url) => new TaskParameter(url);
    }

    public class TaskParameter
    {
        static readonly HttpClient Http = new HttpClient();
        readonly string url;
        public TaskParameter(string url) { this.url = url; }

        /// <summary>The file that holds the URL's image once preloaded.</summary>
        public string CacheFile
        {
            get
            {
                using (var sha = SHA1.Create())
                    return Path.Combine(DataStore.DataDir, "image-cache", BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", ""));
            }
        }

        /// <summary>Images are kept as downloaded; the size only matters to a drawing platform.</summary>
        public TaskParameter DownSample(int width = 0, int height = 0) => this;

        public async Task PreloadAsync()
        {
            var bytes = await Http.GetByteArrayAsync(url).ConfigureAwait(false);
            Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
            File.WriteAllBytes(CacheFile, bytes);
        }
    }
}
