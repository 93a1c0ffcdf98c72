using System;
using CommonServiceLocator;
using welmeVo.Controls;
using welmeVo.Converters;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Resources;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    /// <summary>
    /// SelfieRecorder question: the front camera's preview (blurred and with the face silhouette
    /// as the question sets) and a button that starts and stops the recording through
    /// ICameraService; the recorded file is the answer (VideoFile).
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelfieRecorderView : ContentView, INavigationInfo, IDataInitializer
    {
        SelfieRecorderQuestionResModel questionObj;
        bool isRecording;

        ICameraService Camera => ServiceLocator.Current.GetInstance<ICameraService>();

        public SelfieRecorderView()
        {
            InitializeComponent();
            btnRecord.Text = AppResources.Record;
            // A path the platform preview reports is taken as the answer as well.
            cameraPreview.RecordingPathUpdated += (s, e) =>
            {
                if (questionObj != null && !string.IsNullOrEmpty(cameraPreview.RecordingPath))
                    questionObj.VideoFile = cameraPreview.RecordingPath;
            };
        }

        public void ViewWillAppear()
        {
            if (questionObj == null)
                questionObj = VMLocator.SurveyViewModel.CurrentQuestion as SelfieRecorderQuestionResModel;
        }

        public void ViewWillDisappear()
        {
            // Leaving the question while recording keeps what was recorded so far.
            if (isRecording)
                StopRecording();
            BindingContext = new object();
            BindingContext = null;
        }

        public void SetQuestionObject(BaseQuestionRes obj)
        {
            questionObj = obj as SelfieRecorderQuestionResModel;
            lblQuestion.Text = new ParseExpressionStringConverter().Convert(obj.QuestionText, null, null, null).ToString();
            cameraPreview.HasBlur = questionObj.HasCameraBlurEffect;
        }

        async void btnRecord_Clicked(object sender, EventArgs e)
        {
            if (isRecording)
            {
                StopRecording();
                return;
            }
            isRecording = true;
            btnRecord.Text = AppResources.Stop;
            await Camera.StartRecording();
        }

        void StopRecording()
        {
            isRecording = false;
            btnRecord.Text = AppResources.Record;
            var path = Camera.StopRecording();
            cameraPreview.RecordingPath = path;
            if (questionObj != null && !string.IsNullOrEmpty(path))
                questionObj.VideoFile = path;
        }
    }
}
