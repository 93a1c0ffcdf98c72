/*
 * Shows one single-choice question, first taken from the survey view model, then replaceable
 * through SetQuestionObject; disappearing releases the radio list and binding context.
 */
using System;
using System.Text;
using welmeVo.Converters;
using welmeVo.Controls;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleImageSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        public SingleImageSelectionView()
        {
            InitializeComponent();
            radioList.QuestionObject = VMLocator.SurveyViewModel.CurrentQuestion as WithOtherSelection;
        }
        public void ViewWillAppear() { }
        public void ViewWillDisappear()
        {
            radioList.OnViewDisappear();
            // Setting a fresh object before null makes sure the context really changes, even if it
            // was already null, so bound children let go of it.
            BindingContext = new object();
            BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            // The question must be a WithOtherSelection, or the cast gives null and reading
            // Answers below throws.
            WithOtherSelection singleQues = obj as WithOtherSelection;
            lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
            radioList.QuestionObject = singleQues;
            radioList.ItemsSource = singleQues.Answers;
        }
    }
}
