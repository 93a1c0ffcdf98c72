/*
 * Shows a multi-selection survey question. The constructor hands the survey's current question to
 * the check list, SetQuestionObject fills the label, image and check list for a given question,
 * and ViewWillDisappear notifies the check list and then clears the binding context.
 */
using welmeVo.Controls;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        private bool initialized = false;

        public MultiSelectionView()
        {
            InitializeComponent();
            // The "as" cast yields null when the current question is not a WithOtherSelection.
            checkList.QuestionObject = VMLocator.SurveyViewModel.CurrentQuestion as WithOtherSelection;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Sizes below zero are ignored, so the flag is set only once a real size arrives.
            if (width < 0 || height < 0)
                return;
            if (initialized)
                return;
            initialized = true;
        }

        public void ViewWillAppear()
        {
        }

        public void ViewWillDisappear()
        {
            checkList.OnViewDisappear();
            // Assigning a fresh object before null makes the context actually change, even when it
            // was already null.
            BindingContext = new object();
            BindingContext = null;
        }

        public void SetQuestionObject(Models.JsonModels.Responses.BaseQuestionRes obj)
        {
            WithOtherSelection question = obj as WithOtherSelection;

            lblQuestion.Text = new Converters.ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
            img.Source = question.Image;
            img.IsVisible = question .HasImage ;

            checkList.QuestionObject = question;
            // The question object is assigned before the items source.
            checkList.ItemsSource = question.Answers;
        }
    }
}
