using System.Threading.Tasks;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to control device session video recorder
    /// </summary>
    public interface ISessionRecordService
    {
        /// <summary>
        /// Whether scrren is currently recording
        /// </summary>
        Task<bool> IsRecording { get; }

        /// <summary>
        /// Strats session recording
        /// </summary>
        Task StartSession(string name);

        /// <summary>
        /// Stops session recording and shares video.
        /// </summary>
        Task StopSession();
    }
}
