/*
 * Shows a survey question's text and optional image, and lets the user pick a minute value from 0
 * to 59 that is written into the current duration question. SetQuestionObject fills the labels and
 * stores the question, while the minutes picker writes each selection into that stored question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welmeVo.Controls;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using welmeVo.Converters;

namespace welmeVo.Pages.Views {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class MSelectionView : ContentView, INavigationInfo, IDataInitializer
	{

		private DurationMQuestionResModel questionObj;
		public MSelectionView ()
		{
			InitializeComponent ();

			// Items are "0" to "59" in order, so a selected index equals its minute value: index
			// 15 stores 15 minutes.
			minutesListView.ItemsSource.AddRange(Enumerable.Range(0, 60)
			                                         .Select(v => v.ToString())
			                                         .ToList());

			minutesListView.SelectedIndexChanged = (index) => {
				if (questionObj == null) {
					// When a selection arrives before SetQuestionObject has stored a question, the
					// survey view model's current question is used.
					questionObj = VMLocator.SurveyViewModel.CurrentQuestion as DurationMQuestionResModel;
				}

				// A current question that is not a duration question leaves the selection
				// unrecorded.
				if (questionObj == null) {
					return;
				}

				questionObj.Minutes = index;
			};
		}

		#region INavigationInfo implementation

		public void ViewWillAppear ()
		{

		}

		public void ViewWillDisappear ()
		{
			// Assigning a fresh object first ensures the following null is a real change, so
			// bindings detach even when the context was already null.
			this.BindingContext = new object ();
			this.BindingContext = null;
		}

		public void SetQuestionObject (BaseQuestionRes obj)
		{
			questionObj = obj as DurationMQuestionResModel;

			lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
			img.IsVisible = questionObj.HasImage;
			img.Source = questionObj.Image;
		}

		#endregion
	}
}
