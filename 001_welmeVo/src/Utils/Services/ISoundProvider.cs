using System.Threading.Tasks;

namespace welmeVo.Utils.Services
{

    /// <summary>
    /// Defines service to play sounds
    /// </summary>
    public interface ISoundProvider
    {
        /// <summary>
        /// Plays a sound located in /Resources/Raw
        /// </summary>
        /// <param name="filename">Sound file name without extension</param>
        Task PlaySoundAsync(string filename);

        /// <summary>
        /// Prepares system to record a video
        /// </summary>
        Task PrepareForRecording();

        /// <summary>
        /// Finishes audio session
        /// </summary>
        Task FinishRecording();
    }
}
