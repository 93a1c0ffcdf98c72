/*
 * Shows one survey question as a multi-select checklist. The constructor links the checklist to
 * the view model's current question, SetQuestionObject then fills the label and answers, and
 * ViewWillDisappear notifies the checklist before clearing bindings.
 */
using welmeVo.Controls;
using welmeVo.Converters;
using welmeVo.Models.JsonModels.Responses;

using System;
using System.Text;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
	public partial class MultiImageSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
		public MultiImageSelectionView ()
		{
			InitializeComponent ();

            this.checkList.QuestionObject = welmeVo.ViewModel.VMLocator.SurveyViewModel.CurrentQuestion as WithOtherSelection; ;
        }

        public void ViewWillAppear()
        {
        }

        public void ViewWillDisappear()
        {
            checkList.OnViewDisappear();

            // Assigning a throwaway object before null makes the context change even when it was
            // already null.
            this.BindingContext = new object();
            this.BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            var question = obj as WithOtherSelection;

            // The converter runs without target type, parameter or culture.
            lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();

            this.checkList.QuestionObject = question;
            this.checkList.ItemsSource = question.Answers;
        }
    }
}
