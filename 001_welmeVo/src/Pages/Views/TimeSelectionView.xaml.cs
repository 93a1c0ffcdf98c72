/*
 * Shows one time question: SetQuestionObject fills the label and image and binds the time picker
 * two-way to the model's Time, and ViewWillDisappear clears the view's binding context.
 */
using System;
using welmeVo.Controls;
using Xamarin.Forms;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Pages.Views
{
    public partial class TimeSelectionView : ContentView, INavigationInfo, IDataInitializer
    {
        private TimeQuestionResModel questionObj;

        public TimeSelectionView()
        {
            InitializeComponent();
        }

        #region INavigationInfo

        public void ViewWillAppear()
        {
        }

        public void ViewWillDisappear()
        {
            BindingContext = new object();
            BindingContext = null;
        }

        #endregion

        #region IDataInitializer

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            // The cast yields null for any other question type, so the caller must pass a
            // TimeQuestionResModel or the next lines throw.
            questionObj = obj as TimeQuestionResModel;

            lblQuestion.Text =
                new Converters.ParseExpressionStringConverter()
                    .Convert(obj.QuestionText, null, null, null).ToString();

            img.IsVisible = questionObj.HasImage;
            img.Source = questionObj.Image;

            timePicker.BindingContext = questionObj;
            // Two-way mode writes the user's picked time back into questionObj.Time.
            timePicker.SetBinding(Xamarin.Forms.TimePicker.TimeProperty, new Binding("Time", BindingMode.TwoWay));
        }

        #endregion
    }
}
