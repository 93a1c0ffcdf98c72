namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines service to obtain current app build number and version
    /// </summary>
    public interface IAppInfo
    {
        /// <summary>
        /// Gets app version
        /// </summary>
        /// <returns>App version</returns>
        string GetVersion();

        /// <summary>
        /// Gets app build number
        /// </summary>
        /// <returns>App build number</returns>
        string GetBuildNumber();
    }
}
