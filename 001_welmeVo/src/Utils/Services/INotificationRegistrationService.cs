/*
 * Declares async operations to register the device with tags, deregister it, or refresh its
 * registration.
 */
using System.Threading.Tasks;

namespace welmeVo.Utils.Services
{
    public interface INotificationRegistrationService
    {
        Task DeregisterDeviceAsync();
        Task RegisterDeviceAsync(params string[] tags);
        Task RefreshRegistrationAsync();
    }
}
