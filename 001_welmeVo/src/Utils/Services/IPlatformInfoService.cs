namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to get app platform
    /// </summary>
    public interface IPlatformInfoService
    {
        /// <summary>
        /// Gets platform name
        /// </summary>
        string OS { get; }
    }
}
