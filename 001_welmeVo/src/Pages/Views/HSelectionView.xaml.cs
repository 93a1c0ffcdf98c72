/*
 * Shows an hours question: a picker of 0 through 24, the question text and an optional image, and
 * writes the picked index back into the question model. SetQuestionObject normally supplies the
 * model, but a selection made before it falls back to the survey view model's current question.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Resources;
using welmeVo.Controls;
using welmeVo.ViewModel;
using welmeVo.Converters;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        DurationHQuestionResModel questionObj;

        public HSelectionView()
        {
            InitializeComponent();

            // Enumerable.Range(0, 25) gives "0" to "24", so a selected index equals the hour, e.g.
            // index 7 stores Hours = 7.
            hoursListView.ItemsSource.AddRange(Enumerable.Range(0, 25).Select(v => v.ToString()).ToList());
            hoursListView.SelectedIndexChanged = (index) =>
            {
                if (questionObj == null)
                {
                    questionObj = VMLocator.SurveyViewModel.CurrentQuestion as DurationHQuestionResModel;
                }
                // When the current question is not a DurationHQuestionResModel, the selection is
                // ignored.
                if (questionObj == null)
                    return;

                questionObj.Hours = index;
            };
        }

        public void ViewWillAppear() { }

        public void ViewWillDisappear()
        {
            //preventing memory leaks
            this.BindingContext = new object();
            this.BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj = obj as DurationHQuestionResModel;

            // The converter gets only the raw question text, with no target type, parameter or
            // culture, and its result is turned into the label string.
            lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
            img.IsVisible = questionObj.HasImage;
            img.Source = questionObj.Image;
        }
    }
}
