/*
 * Shows one equalizer-slider survey question: a range slider, two images, the question text and a
 * label with the current value. SetQuestionObject fills the controls and binds the slider and
 * label to the question's Value. On the first layout with a real size, the view falls back to the
 * survey view model's current question if none was set, resets Value to 0 and fades the slider in.
 * The plus and minus buttons move the value by one within the slider's range.
 */
using System;
using System.Threading.Tasks;
using welmeVo.Controls;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderEqualizerView : ContentView, INavigationInfo, IDataInitializer
    {
        /// <summary>
        /// Set by SetQuestionObject, or read from the survey view model's current question on first
        /// layout if still null.
        /// </summary>
        EqualizerSliderQuestionResModel questionObj;

        /// <summary>
        /// Keeps the first-layout setup from running again on later size allocations.
        /// </summary>
        bool initialized;

        public SliderEqualizerView()
        {
            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                slider.HeightRequest = 350;
            }

            if (Device.OS == TargetPlatform.Android)
            {
                slider.StepFrequency = 1;
                slider.SnapsTo = Syncfusion.SfRangeSlider.XForms.SnapsTo.StepValues;
                btnIncrease.FontSize = btnDecrease.FontSize = 20;
            }
        }

        protected override async void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Xamarin reports negative sizes before the view is measured, so setup waits for a
            // real size.
            if (width < 0 || height < 0)
                return;

            if (initialized)
                return;
            initialized = true;

            await Task.Delay(300);

            if (questionObj is null)
                questionObj = VMLocator.SurveyViewModel.CurrentQuestion as EqualizerSliderQuestionResModel;

            if (questionObj == null)
                return;

            // Through the bindings set in SetQuestionObject, this also moves the slider and
            // updates the value label.
            questionObj.Value = 0;

            try
            {
                await sliderContainer.FadeTo(1, 300);
            }
            catch
            {
                // If the fade fails, the container is made fully visible directly.
                sliderContainer.Opacity = 1;
            }
        }

        public void ViewWillAppear()
        {
        }

        public void ViewWillDisappear()
        {
            // Assigning an object and then null changes the context twice, so inheriting children
            // see a change even when it was already null.
            BindingContext = new object();
            BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj = obj as EqualizerSliderQuestionResModel;

            lblQuestion.Text = new Converters.ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();

            img1.Source = questionObj.Image1;
            img2.Source = questionObj.Image2;

            lblValue.BindingContext = questionObj;
            lblValue.SetBinding(Label.TextProperty, "Value");

            slider.Minimum = questionObj.Min;
            slider.Maximum = questionObj.Max;
            slider.TickFrequency = questionObj.TickFrequency;
            slider.BindingContext = questionObj;
            // Two-way binding, so dragging the slider writes back to Value and the label follows.
            slider.SetBinding(Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ValueProperty, "Value", BindingMode.TwoWay);

            lblMin.Text = slider.Minimum.ToString();
            lblMax.Text = slider.Maximum.ToString();
        }

        void IncreaseValue(object sender, EventArgs e)
        {
            // With Value 4 and Maximum 5 this sets 5; at 5, 6 exceeds Maximum and nothing changes.
            var newValue = slider.Value + 1;
            if (newValue <= slider.Maximum)
            {
                slider.Value = newValue;
            }
        }

        void DecreaseValue(object sender, EventArgs e)
        {
            var newValue = slider.Value - 1;
            if (newValue >= slider.Minimum)
            {
                slider.Value = newValue;
            }
        }
    }
}
