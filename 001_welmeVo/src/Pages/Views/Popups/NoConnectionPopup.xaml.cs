/*
 * Builds in code the body of a popup shown when there is no connection: an icon, a title and a
 * message are stacked vertically and passed to AlertPopupBase through AlertContent.
 */
using welmeVo.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views.Popups
{
    public class NoConnectionPopup : AlertPopupBase
    {
        public NoConnectionPopup()
        {

            // Children stack top to bottom in the order they are added: icon, title, then message,
            // 20 units apart.
            StackLayout stackLayout = new StackLayout {
                Spacing = 20,                
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The cast throws if the NoConnectionIcon resource is missing or is not a string.
            var image = new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                WidthRequest = 120,
                HeightRequest = 120,
                HorizontalOptions = LayoutOptions.Center,
                Source = (string)Application.Current.Resources["NoConnectionIcon"]
            };

            stackLayout.Children.Add(image);

            // Parsing "Center" with the Forms converter yields TextAlignment.Center.
            Label label = new Label {
                Text = AppResources.ConError,
                Style = (Style)Application.Current.Resources["AlertTitleStyle"],
                HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center")
            };


            stackLayout.Children.Add(label);

            Label label2 = new Label {
                Text = AppResources.InternetErrorMsg
            };
            label2.Style = (Style)Application.Current.Resources["AlertTextStyle"];
            label2.HorizontalTextAlignment = (TextAlignment)new TextAlignmentConverter().ConvertFromInvariantString("Center");
            stackLayout.Children.Add(label2);

            AlertContent = stackLayout;
        }
    }
}
