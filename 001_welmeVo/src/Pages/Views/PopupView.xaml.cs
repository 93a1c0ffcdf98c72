/*
 * A popup control that shows a caller-supplied view over a dimmed overlay. Show fades the overlay
 * to half opacity, then reveals and scales up the frame; Close reverses these steps and then
 * detaches the hosted view, and tapping the overlay calls Close. The next button passes through
 * the survey view model's RapidTapPreventor before invoking the NextClicked callback.
 */
using System;
using System.Threading.Tasks;
using welmeVo.Resources;
using welmeVo.ViewModel;
using Xamarin.Forms;

namespace welmeVo.Pages.Views
{
    public partial class PopupView : ContentView
    {
        public Action NextClicked;
        int _surveyFontSize = 18;
        public int SurveyFontSize
        {
            get { return _surveyFontSize; }
            set
            {
                if (_surveyFontSize == value)
                    return;
                _surveyFontSize = value;
                OnPropertyChanged(nameof(SurveyFontSize));
            }
        }

        bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set
            {
                if (_isOpen == value)
                    return;
                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }



        public PopupView()
        {
            InitializeComponent();
            // On tablets the survey font grows from the default 18 to 22.
            if (Device.Idiom == TargetIdiom.Tablet)
                SurveyFontSize = 22;
            var gesture = new TapGestureRecognizer((v) => {
                Close();
            });
            boxOverlay.GestureRecognizers.Add(gesture);
        }

        public async void btnNext_Clicked(object s, EventArgs e)
        {
            await VMLocator.SurveyViewModel.RapidTapPreventor(
                async () =>
               {
                   // If no handler is assigned, the button press does nothing.
                   NextClicked?.Invoke();
               });
        }

        public void SetContent(View view)
        {
            scrollableContentView.Content = view;
        }

        public async void Show()
        {
            // IsOpen turns true before the animations run, so bindings see the popup as open while
            // it is still fading in.
            IsOpen = true;
            this.IsVisible = true;
            await boxOverlay.FadeTo(.5, 50, Easing.SinInOut);
            frame.IsVisible = true;
            await frame.ScaleTo(1, 50, Easing.SinInOut);

        }

        public async Task Close()
        {
            // IsOpen turns false immediately, before the closing animation finishes.
            IsOpen = false;
            await frame.ScaleTo(0.7, 50, Easing.SinInOut);
            frame.IsVisible = false;
            await boxOverlay.FadeTo(0, 50, Easing.SinInOut);
            this.IsVisible = false;
            var v = scrollableContentView.Content;
            if (v != null)
            {
                // The hosted view's bindings are moved off its old context and then cleared before
                // the view is removed from the popup.
                v.BindingContext= new object();
                v.BindingContext=null;
                scrollableContentView.Content = null;
            }
        }
    }
}
