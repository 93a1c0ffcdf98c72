/*
 * Plays a survey video question and advances the survey when playback ends. The question is set
 * through SetQuestionObject or, failing that, read from the survey view model when the view
 * appears, which starts playback at normal speed. Disappearing unsubscribes the finish handler,
 * which the constructor alone subscribes, then clears the binding context and stops playback.
 */
using welmeVo.Converters;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Utils;
using welmeVo.ViewModel;
using MediaManager;
using MediaManager.Playback;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoView : ContentView, Controls.INavigationInfo, IDataInitializer
    {
        private VideoQuestionResModel questionObj;
        public VideoView() {
            InitializeComponent();
            CrossMediaManager.Current.MediaItemFinished += Current_MediaItemFinished;
        }

        /// <summary>
        /// Any finished item advances the survey, so a video reaching its end counts as the answer;
        /// the handler is subscribed in the constructor and removed when the view disappears.
        /// </summary>
        void Current_MediaItemFinished(object sender, MediaManager.Media.MediaItemEventArgs e) => VMLocator.SurveyViewModel.NextQuestion(null);

        public void ViewWillAppear() {
            if (questionObj == null) {
                // A non-video current question casts to null here and then skips playback.
                questionObj = VMLocator.SurveyViewModel.CurrentQuestion as VideoQuestionResModel;
            }
            if (questionObj == null) {
                return;
            }
#pragma warning disable CS4014
            CrossMediaManager.Current.Speed = 1;
            CrossMediaManager.Current.Play("file://" + Preferences.Get(questionObj.VideoUrl, questionObj.VideoUrl));
#pragma warning restore CS4014
        }

        public void ViewWillDisappear() {
            CrossMediaManager.Current.MediaItemFinished -= Current_MediaItemFinished;
            BindingContext = new object();
            BindingContext = null;
            if (CrossMediaManager.Current.IsPlaying()) {
                CrossMediaManager.Current.Stop();
            }
        }

        public void SetQuestionObject(BaseQuestionRes obj) {
            questionObj = obj as VideoQuestionResModel;
            // The text is read from obj, not the cast result, so it is set even when obj is not a
            // video question.
            lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
        }
    }
}
