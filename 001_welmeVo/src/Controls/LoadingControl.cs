using Xamarin.Forms;

namespace welmeVo.Controls
{
    /// <summary>
    /// Busy overlay: shown while the binding context's IsBusy is true, with its LoadingText under
    /// a spinner. Hidden when the context has no IsBusy.
    /// </summary>
    public class LoadingControl : ContentView
    {
        public LoadingControl()
        {
            IsVisible = false;
            BackgroundColor = Color.FromRgba(0, 0, 0, 0.3);
            this.SetBinding(IsVisibleProperty, new Binding("IsBusy") { FallbackValue = false });

            var text = new Label { TextColor = Color.White, HorizontalTextAlignment = TextAlignment.Center };
            text.SetBinding(Label.TextProperty, "LoadingText");
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children = { new ActivityIndicator { IsRunning = true, Color = Color.White }, text }
            };
        }
    }
}
