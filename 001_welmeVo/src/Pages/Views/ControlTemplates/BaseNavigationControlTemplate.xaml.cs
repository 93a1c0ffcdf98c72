/*
 * Code-behind for a compiled XAML control template whose markup is loaded when constructed.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views.ControlTemplates {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BaseNavigationControlTemplate : ControlTemplate {
		public BaseNavigationControlTemplate() {
			// Applies the compiled XAML markup; without this call the template defines nothing.
			InitializeComponent();
		}
	}
}
