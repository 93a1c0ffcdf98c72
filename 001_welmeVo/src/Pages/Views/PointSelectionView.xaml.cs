/*
 * Shows a point-selection survey question. SetQuestionObject fills in the question text and axis
 * labels. Selection events from point_OnSelectionChanged write inverted coordinates into that
 * question's Point. If no question was set, the handler falls back to the survey view model's
 * current question.
 */
using welmeVo.Controls;
using welmeVo.Converters;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.XamJam.Screen;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PointSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        private int gridSize = 250;
        private int gridFontSize = 12;

        public int GridSize
        {
            get { return gridSize; }
            set
            {
                // Skipping equal values avoids raising a change notification that would make bound
                // controls lay out again.
                if (gridSize == value)
                {
                    return;
                }
                gridSize = value;
                OnPropertyChanged(nameof(GridSize));
            }
        }

        public int GridFontSize
        {
            get { return gridFontSize; }
            set
            {
                if (gridFontSize == value)
                {
                    return;
                }
                gridFontSize = value;
                OnPropertyChanged(nameof(GridFontSize));
            }
        }

        private PointSelectionQuestionResModel questionObj;
        public PointSelectionView()
        {
            InitializeComponent();
            // Tablets get a larger grid and font; the crosshair size below is set separately.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                GridSize = 450;
                GridFontSize = 18;
            }
            var displaySize = CrossScreen.Current.Size;
            var screenHeight = displaySize.Height;
            // Heights under 512 give a 170 crosshair, 512 to 569 give 210, and taller screens keep
            // the XAML size.
            if (screenHeight < 512)
            {
                crosshairGrid.WidthRequest = 170;
                crosshairGrid.HeightRequest = 170;
            }
            else if (screenHeight < 570)
            {
                crosshairGrid.WidthRequest = 210;
                crosshairGrid.HeightRequest = 210;
            }
        }

        public void point_OnSelectionChanged(object s, PointEventArgs e)
        {
            // Lazily resolves the question when SetQuestionObject has not been called first.
            if (questionObj == null)
            {
                questionObj = VMLocator.SurveyViewModel.CurrentQuestion as PointSelectionQuestionResModel;
            }

            if (questionObj == null)
            {
                return;
            }

            //For some reason inverting is required
            questionObj.Point.X = 6 - e.X;

            // For example, an event at (2, 5) is stored as (4, 1).
            questionObj.Point.Y = 6 - e.Y;
        }

        public void ViewWillAppear()
        {

        }
        public void ViewWillDisappear()
        {
            // Assigning a fresh object first makes the null assignment a real change, so bindings
            // detach even if the context was already null.
            BindingContext = new object();
            BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj = obj as PointSelectionQuestionResModel;
            lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
            lblX.Text = questionObj.XLabel;
            lblY.Text = questionObj.YLabel;
        }
    }
}
