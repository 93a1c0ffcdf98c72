/*
 * A popup control that shows an achievement message over a dimmed overlay and closes when the
 * overlay or a hidden button on its image is tapped. Show sets IsOpen, fades the overlay to half
 * opacity, reveals and scales the root layout to full size, and only then calls AddControls.
 * AddControls reads the background image's laid-out size, places the close button and binds the
 * font size, text width and message. Close undoes this in reverse: shrink, hide the layout, fade
 * the overlay, hide the control. All four animations run for 50 ms each.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using welmeVo.ViewModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AchivementMessageBox : ContentView
    {
        double imgWidth;
        double circleWH;
        double xOffset;
        double backgroundImageHeight;
        TransparentButton transButt;

        /// <summary>
        /// Backs IsOpen; the setter raises a change notification only when the value actually
        /// differs.
        /// </summary>
        bool _isOpen;
        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                if (_isOpen == value)
                    return;

                _isOpen = value;
                OnPropertyChanged(nameof(IsOpen));
            }
        }
        public AchivementMessageBox()
        {
            InitializeComponent();

            // The Task returned by Close is not awaited here; the tap only starts the closing
            // animations.
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer(c => Close());

            boxOverlay.GestureRecognizers.Add(tapGestureRecognizer);
        }


        private void Button_Clicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Being async void, callers cannot await it, so the caller resumes at the first await
        /// while the animations and AddControls continue.
        /// </summary>
        public async void Show()
        {
            IsOpen = true;
            this.IsVisible = true;
            await boxOverlay.FadeTo(0.5, 50, Easing.SinInOut);
            rootLayout.IsVisible = true;
            await rootLayout.ScaleTo(1, 50, Easing.SinInOut);

            // Runs after the layout is visible and scaled, so it reads the sizes laid out at that
            // point.
            AddControls();


        }



        /// <summary>
        /// The returned Task completes only after the overlay has faded and the control is hidden.
        /// </summary>
        public async Task Close()
        {
            IsOpen = false;

            await rootLayout.ScaleTo(0.7, 50, Easing.SinInOut);
            rootLayout.IsVisible = false;
            await boxOverlay.FadeTo(0, 50, Easing.SinInOut);
            this.IsVisible = false;

        }

        class ControlViewModel
        {
            public double FontSize { get; set; }
            public double Width { get; set; }
            public string Message { get; set; }

            public string ImageName
            {
                get
                {
                    // Recomputed on each read from the current user's language, so Es gets the
                    // localized image and every other language the default one.
                    return VMLocator.LoginVM.CurrentUser.SelectedLanguage == Models.Enums.LangEnum.Es ? "achivementPopupes.png" : "achivementPopup.png";
                }
            }
             

        }
        private void AddControls()
        {
            backgroundImageHeight = backImg.Height;
            // Image width is derived from height at a fixed aspect ratio, e.g. height 500 gives
            // floor(268.1...) = 268, circleWH 53.6, and a 400-wide root gives xOffset (400 - 268)
            // / 2 = 66.
            imgWidth = Math.Floor(0.5362903475761414 * backgroundImageHeight);
            circleWH = imgWidth * 0.2;
            xOffset = (this.rootLayout.Width - imgWidth) / 2;
            // With the numbers above the button lands at x = 268 * 0.4 + 66 = 173.2 and y = 500 *
            // 0.853 = 426.5.
            AddButton(0.400, 0.853);
            // Font size scales with image height, e.g. 500 * 0.0363 = 18.15 rounds up to 19.
            double fontSize = Math.Ceiling(this.backgroundImageHeight * 0.0363);
            double w = Math.Ceiling(this.backImg.Width * 0.35);

            // A null study message becomes an empty string; a new context replaces the old one on
            // every Show.
            ControlViewModel controlViewModel = new ControlViewModel() { FontSize = fontSize, Message = VMLocator.SurveyViewModel.LocalDataManager.StudySettings.Message ?? "", Width = w };
            this.BindingContext = controlViewModel;
        }
        void AddButton(double xProportnal, double yProportnal)
        {
            double x = imgWidth * xProportnal + xOffset;
            double y = backgroundImageHeight * yProportnal;

            // The button of an earlier Show is replaced, not stacked.
            if (transButt != null)
                rootLayout.Children.Remove(transButt);
            transButt = new TransparentButton();
            transButt.Clicked += Button_Clicked;
            AbsoluteLayout.SetLayoutFlags(transButt, AbsoluteLayoutFlags.None);
            // With no layout flags the bounds are absolute units, not proportions of the layout.
            AbsoluteLayout.SetLayoutBounds(transButt, new Rectangle(x, y, circleWH, circleWH));
            rootLayout.Children.Add(transButt);
        }

       
    }
}
