/*
 * Shows one category-slider survey question, where each whole slider position picks one of the
 * question's answers. Moving the slider clears every answer's selection, marks the answer at that
 * position (if any) and copies its text into SelectedValueText, which a bound label displays.
 * SetQuestionObject supplies the question, slider range, question text and image. If the slider
 * moves before that call, the handler falls back to the survey view model's current question.
 */
using System;
using System.Linq;
using welmeVo.Controls;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Forms;

namespace welmeVo.Pages.Views
{
    public partial class SliderCategoryView : ContentView, INavigationInfo, IDataInitializer
    {
        /// <summary>
        /// Question being answered, set by SetQuestionObject or lazily by the slider handler.
        /// </summary>
        private CategorySliderQuestionResModel questionObj;
        public SliderCategoryView()
        {
            InitializeComponent();
            // iOS moves both labels down and listens to ValueChangedEx; other platforms listen to
            // ValueChanging, and both events go to the same handler.
            if (Device.OS == TargetPlatform.iOS)
            {
                lblMin.Margin = new Thickness(0, 80, 0, 0);
                lblMax.Margin = new Thickness(0, 80, 0, 0);
                rangeSlider.ValueChangedEx += rangeSlider_ValueChanging;
            }
            else
            {
                rangeSlider.ValueChanging += rangeSlider_ValueChanging;
            }

            if (VMLocator.SurveyViewModel.CurrentQuestion != null && VMLocator.SurveyViewModel.CurrentQuestion is CategorySliderQuestionResModel)
            {
                // Maximum is the answer count minus one so positions 0 to n-1 map to answers; for
                // example, 5 answers give a range of 0 to 4.
                rangeSlider.Maximum = ((CategorySliderQuestionResModel)VMLocator.SurveyViewModel.CurrentQuestion).Answers.Count - 1;
            }
        }

        public void ViewWillDisappear()
        {
        }

        public void ViewWillAppear()
        {
        }

        void rangeSlider_ValueChanging(object sender, ValueEventArgs e)
        {
            if (questionObj == null)
            {
                questionObj = VMLocator.SurveyViewModel.CurrentQuestion as CategorySliderQuestionResModel;
            }
            if (questionObj == null) return;
            // Clearing every selection and the text first means a position with no matching answer
            // leaves nothing selected.
            foreach (AnswerResModel answer in questionObj.Answers)
            {
                answer.IsSelected = false;
            }
            questionObj.SelectedValueText = "";
            double ind = rangeSlider.Value;
            // The event's value is preferred; the slider's own value is used only when no event
            // args are passed.
            if (e != null)
            {
                ind = e.Value;
            }

            // The cast truncates, so 2.7 selects index 2; ElementAtOrDefault returns null past the
            // last answer, so out-of-range positions select nothing.
            if (ind >= 0 && questionObj.Answers.ElementAtOrDefault((int)ind) != null)
            {
                var selectedAnswer = questionObj.Answers[(int)ind];
                selectedAnswer.IsSelected = true;
                questionObj.SelectedValueText = selectedAnswer.Text;
            }
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj = obj as CategorySliderQuestionResModel;

            //set number of ticks
            rangeSlider.Maximum = questionObj.Answers.Count - 1;

            //set question text
            lblQuestion.Text = new Converters.ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();

            //set image
            img.IsVisible = questionObj.HasImage;
            img.Source = (ImageSource)questionObj.Image;

            //set seected answer text
            lblValue.BindingContext = questionObj;
            // The label shows SelectedValueText, which the slider handler rewrites on every move.
            lblValue.SetBinding(Label.TextProperty, "SelectedValueText");
        }
    }
}
