namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to work with device time zone
    /// </summary>
    public interface ITimeZone
    {
        /// <summary>
        /// Gets device time zone
        /// </summary>
        /// <returns>Time zone name</returns>
        string GetLocalTimeZoneId();
    }
}
