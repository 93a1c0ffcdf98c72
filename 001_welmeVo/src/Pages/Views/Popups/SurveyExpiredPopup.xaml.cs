/*
 * Popup built on AlertPopupBase, with its content defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyExpiredPopup : AlertPopupBase
    {
        public SurveyExpiredPopup() : base()
        {
            // Builds the XAML-defined layout after the base constructor has run.
            InitializeComponent();
        }
    }
}
