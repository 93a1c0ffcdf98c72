/*
 * Lets the user pick hours and minutes from two lists and stores the combined duration on the
 * current survey question. When either list's selection changes, a TimeSpan is built from that
 * list's new index and the other list's current index. The question comes from SetQuestionObject,
 * or is fetched from the survey view model the first time a selection changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    // Picks Hours:Mins and stores them in the DurationHMQuestionResModel
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HMSelectionView : ContentView, Controls.INavigationInfo, IDataInitializer
    {
        private DurationHMQuestionResModel questionObj;

        public HMSelectionView()
        {
            InitializeComponent();
            // The item index equals the value, so Range(0, 25) offers hours 0 to 24.
            hoursListView.ItemsSource.AddRange(Enumerable.Range(0, 25).Select(i => i.ToString()).ToList());
            minutesListView.ItemsSource.AddRange(Enumerable.Range(0, 60).Select(i => i.ToString()).ToList());

            hoursListView.SelectedIndexChanged = (index) =>
            {
                if (questionObj == null)
                    questionObj = VMLocator.SurveyViewModel.CurrentQuestion as DurationHMQuestionResModel;

                if (questionObj == null)
                    return;

                // For example, hour index 2 with minutes index 30 stores 02:30:00.
                questionObj.Time = new TimeSpan(index, minutesListView.SelectedIndex, 0);
            };

            minutesListView.SelectedIndexChanged = (index) =>
            {
                if (questionObj == null)
                    questionObj = VMLocator.SurveyViewModel.CurrentQuestion as DurationHMQuestionResModel;

                if (questionObj == null)
                    return;

                questionObj.Time = new TimeSpan(hoursListView.SelectedIndex, index, 0);
            };
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj = obj as DurationHMQuestionResModel;
            // The question text is passed through the expression converter with no target type,
            // parameter or culture.
            lblQuestion.Text = (new Converters.ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null)).ToString();

            img.IsVisible = questionObj.HasImage;
            img.Source = questionObj.Image;
        }

        public void ViewWillAppear()
        {
        }

        public void ViewWillDisappear()
        {
            // Assigning a fresh object and then null gives two context changes, even when the
            // context was already null.
            BindingContext = new object();
            BindingContext = null;
        }
    }
}
