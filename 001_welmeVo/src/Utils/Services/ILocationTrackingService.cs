using Xamarin.Forms;

namespace welmeVo.Utils.Services
{
    /// <summary>
    /// Defines methods for GPS location tracking
    /// </summary>
    public interface ILocationTrackingService
    {
        /// <summary>
        /// Inits tracking service
        /// </summary>
        /// <param name="navigation">Navigation stack. On some devices it's needed to ask for correct
        /// location permissions, so alert will be shown to determine it.</param>
        void Init(INavigation navigation);
    }
}
