/*
 * Displays a single-choice survey question. The constructor points the radio list at the survey
 * view model's current question. SetQuestionObject later fills in the question text through the
 * expression converter, along with the optional image and the answer items. When the view
 * disappears, the radio list is notified and the binding context is cleared.
 */
using System;
using welmeVo.Controls;
using welmeVo.Converters;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SingleSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        private bool initialized;
        public SingleSelectionView()
        {
            InitializeComponent();
            // The as-cast yields null when the current question is not a WithOtherSelection.
            radioList.QuestionObject = VMLocator.SurveyViewModel.CurrentQuestion as WithOtherSelection;
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Sizes below zero are skipped, so the flag is set only on the first real allocation.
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
            radioList.OnViewDisappear();
            // Assigning a fresh object first makes the following null assignment a real change,
            // even when the context was already null.
            this.BindingContext = new object();
            this.BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            var baseObj = obj as WithOtherSelection;
            lblQuestion.Text = new ParseExpressionStringConverter()
                .Convert(obj.QuestionText, null, null, null).ToString();
            img.Source = baseObj.Image;
            img.IsVisible = baseObj.HasImage;
            radioList.QuestionObject = baseObj;
            radioList.ItemsSource = baseObj.Answers;
        }
        
    }
}
