using System.Threading.Tasks;

namespace welmeVo.Services
{
    /// <summary>
    /// Defines methods to manage images via FF service
    /// </summary>
    public interface IFFImageService
    {
        /// <summary>
        /// Downloads and caches image
        /// </summary>
        /// <param name="url">Image's url</param>
        /// <param name="downsampleSize">Downsample size</param>
        /// <returns>Handle to the work</returns>
        Task DownloadAndCacheImage(string url, int downsampleSize);
    }
}
