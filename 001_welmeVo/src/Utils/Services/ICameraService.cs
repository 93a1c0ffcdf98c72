using System.Threading.Tasks;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to record video with device camera
    /// </summary>
    public interface ICameraService
    {
        /// <summary>
        /// Starts video recording
        /// </summary>
        /// <returns>Handle to the work</returns>
        Task StartRecording();

        /// <summary>
        /// Stops video recording
        /// </summary>
        /// <returns>Path to recorded video</returns>
        string StopRecording();
    }
}
