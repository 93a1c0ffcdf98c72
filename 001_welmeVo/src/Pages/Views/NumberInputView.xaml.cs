/*
 * Displays a survey question that takes a number. SetQuestionObject fills the image and the text
 * box from the question, and ViewWillAppear uses the survey view model's current question when
 * none has been set. Text edits that parse as integers are written back to the question's Value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welmeVo.Models.JsonModels.Responses;
namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NumberInputView : ContentView,welmeVo.Controls.INavigationInfo,IDataInitializer
    {
        NumberInputQuestionResModel questionObj;
        public NumberInputView()
        {
            InitializeComponent();
        }

        
        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj=obj as NumberInputQuestionResModel;

            img.IsVisible=questionObj.HasImage;
            img.Source=questionObj.Image;
            input.Text=questionObj.Value + "";
        }
        public void ViewWillAppear()
        {
            if (questionObj == null)
            {
                questionObj = ViewModel.VMLocator.SurveyViewModel.CurrentQuestion as NumberInputQuestionResModel;
            }
        }

        public void ViewWillDisappear()
        {
            BindingContext = new { };
            BindingContext = null;
        }

        void input_TextChanged(object sender, TextChangedEventArgs e)
        {
            int val;
            // Text that is not an integer, such as "" or "1.5", leaves the stored Value as it was.
            if(int.TryParse(input.Text,out val))
            {
                questionObj.Value=val;
            }
        }
    }
}
