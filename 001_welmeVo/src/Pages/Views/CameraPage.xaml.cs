using welmeVo.Pages.TutorialPages;
using welmeVo.Resources;
using welmeVo.Utils.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    /// <summary>
    /// Supported camera options for video recording
    /// </summary>
    public enum CameraOptions
    {
        /// <summary>
        /// Rear camera
        /// </summary>
        Rear, 

        /// <summary>
        /// Front camera
        /// </summary>
        Front
    }
}
