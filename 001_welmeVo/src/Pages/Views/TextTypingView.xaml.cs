/*
 * Shows a text-entry survey question, taking its question object from SetQuestionObject or, if
 * still unset on appearing, from the survey view model's current question; each edit stores the
 * text in that object and updates a length counter.
 */
using welmeVo.Controls;
using welmeVo.Converters;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextTypingView : ContentView, INavigationInfo, IDataInitializer
	{

		TextQuestionResModel questionObj;

		public TextTypingView()
		{

			InitializeComponent();

		}

		public void ViewWillAppear()
		{
			if (questionObj == null)
			{
				// Only fetched when SetQuestionObject has not already supplied an object.
				questionObj = VMLocator.SurveyViewModel.CurrentQuestion as TextQuestionResModel;
			}

			if (questionObj == null)
				return;

			editorLbl.Text = $"0/{questionObj.MaxLength}";
		}

		public void ViewWillDisappear()
		{
			BindingContext = new object();
			BindingContext = null;
		}

		private void txr_TextChanged(object sender, TextChangedEventArgs e)
		{
			questionObj.Text = txt.Text;
			// With 12 characters typed and MaxLength 200, the label reads "12/200".
			editorLbl.Text = $"{txt.Text.Length}/{questionObj.MaxLength}";
		}

		public void SetQuestionObject(BaseQuestionRes obj)
		{
			questionObj = obj as TextQuestionResModel;

			lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
			img.IsVisible = questionObj.HasImage;
			img.Source = questionObj.Image;
			editorLbl.Text = $"0/{questionObj.MaxLength}";

			if (!string.IsNullOrEmpty(questionObj.Text))
			{
				txt.Text = questionObj.Text;
				// Called directly so the counter reflects the restored text; the handler never
				// reads its event arguments, so null is passed.
				txr_TextChanged(txt, null);
			}

		}
	}
}
