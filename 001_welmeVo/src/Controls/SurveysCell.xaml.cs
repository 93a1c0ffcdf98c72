/*
 * Builds a list row in code that shows the bound item's Name in a padded label styled by the
 * app-wide ListViewLabel resource.
 */
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class SurveysCell : ViewCell
    {
        public SurveysCell()
        {
            View = new ContentView
            {
                Padding = 10,
                Content = new Label
                {
                    Style = (Style)Application.Current.Resources["ListViewLabel"],
                }.Bind(Label.TextProperty, "Name")
            };
        }
    }
}
