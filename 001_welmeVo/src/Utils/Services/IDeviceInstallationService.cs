using welmeVo.Models.JsonModels.Requests;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods to get device installation info
    /// </summary>
    public interface IDeviceInstallationService
    {
        /// <summary>
        /// Push notifications token
        /// </summary>
        string Token { get; set; }

        /// <summary>
        /// Whether device supports notifications
        /// </summary>
        bool NotificationsSupported { get; }

        /// <summary>
        /// Gets device ID
        /// </summary>
        /// <returns>Device ID</returns>
        string GetDeviceId();

        /// <summary>
        /// Gets device installation info to register a device and subscribe for notifications
        /// </summary>
        /// <param name="tags">Subscriptions</param>
        /// <returns>Instance of DeviceInstallation</returns>
        DeviceInstallation GetDeviceInstallation(params string[] tags);
    }
}
