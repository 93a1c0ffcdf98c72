using Xamarin.Forms;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for file access
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Creates path for a new file
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>Absolute path</returns>
        string CreatePathForNewFile(string fileName);
    }
}
