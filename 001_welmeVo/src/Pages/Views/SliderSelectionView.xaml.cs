using welmeVo.Controls;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using FFImageLoading.Forms;
using Syncfusion.SfRangeSlider.XForms;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SliderSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        #region Properties

        SliderQuestionResModel questionObj;
        bool initialized = false;

        #endregion       

        #region Constructor

        public SliderSelectionView()
        {
            InitializeComponent();

            if (Device.Idiom == TargetIdiom.Tablet)
            {
                slider.HeightRequest = 290;
            }

            if (Device.RuntimePlatform == "Android")
            {
                // On Android the slider moves in whole steps of 1, as the +/- buttons do.
                this.slider.StepFrequency = 1;
                this.slider.SnapsTo = SnapsTo.StepValues;


                this.btnIncrease.FontSize = this.btnDecrease.FontSize = 20;

            }
        }

        #endregion

        protected async override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            /*        
                         * INVALID SCENARIOS ***********   
                         */
            if (width < 0 || height < 0)
                return;

            // Only the first valid size allocation runs the setup below; later layout passes
            // return here so the fade and the reset to 0 happen once.
            if (initialized)
                return;
            /* Could Not get accurate height from View, so need to intitialize Controls by triggering event again when required height is known.
                * Which could be known when the height of a view are set
                */

            initialized = true;
           
            //need some delay to allow question panel slide transition to to complete without lag
            await Task.Delay(300);

            // Falls back to the survey's current question when SetQuestionObject was not called
            // before layout.
            if (this.questionObj == null)
                this.questionObj = VMLocator.SurveyViewModel.CurrentQuestion as SliderQuestionResModel;

            if (this.questionObj == null)
                return;


            // The answer starts from the slider's minimum each time the view first gets a size,
            // whatever value the question held; the binding pushes this to the slider and the value label.
            this.questionObj.Value = this.questionObj.Min;

            try
            {
                //gets in focuse of users view and encourage to slide it
                await sliderContainer.FadeTo(1, 300);
            }
            catch
            {
                // If the fade animation throws, the slider is still shown at full opacity so it
                // never stays invisible.
                this.sliderContainer.Opacity = 1;
            }
        }


        #region Helper Method

        public void ViewWillAppear()
        {            
        }

        public void ViewWillDisappear()
        {
            // Assigning a plain object before null makes the bindings detach from the question.
            this.BindingContext = new object();
            this.BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            this.questionObj = obj as SliderQuestionResModel;

            lblQuestion.Text = new Converters.ParseExpressionStringConverter().Convert(obj.QuestionText,null,null,null).ToString();
            img.IsVisible = this.questionObj.HasImage;
            img.Source = this.questionObj.Image;
			lblValue.BindingContext = this.questionObj;
			lblValue.SetBinding(Label.TextProperty, "Value");
            slider.Minimum = this.questionObj.Min;
            slider.Maximum = this.questionObj.Max;
            // A tick frequency equal to Max gives ticks only at the range ends when Min is 0, e.g.
            // Min 0, Max 10 gives ticks at 0 and 10.
            slider.TickFrequency = this.questionObj.Max;
			slider.BindingContext = questionObj;
			slider.SetBinding(SfRangeSlider.ValueProperty, new Binding("Value", BindingMode.TwoWay)); 
			lblMin.Text = slider.Minimum.ToString();
            lblMax.Text = slider.Maximum.ToString();       

        }



        #endregion

        #region Event Methods

      
        /// <summary>
        /// Steps by 1 and ignores the press when it would pass Maximum, so the answer stays inside
        /// the question's range.
        /// </summary>
        void IncreaseValue(object sender, EventArgs e)
        {
            double newValue = slider.Value + 1;
            if (newValue <= slider.Maximum)
            {
                slider.Value = newValue;
            }
        }

        void DecreaseValue(object sender, EventArgs e)
        {
            double newValue = slider.Value - 1;
            if (newValue >= slider.Minimum)
            {
                slider.Value = newValue;
            }
        }

    

        #endregion 
    }
}
