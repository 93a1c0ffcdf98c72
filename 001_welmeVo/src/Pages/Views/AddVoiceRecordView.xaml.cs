/*
 * Records a spoken answer for the current survey question, then lets the user play, pause or
 * discard it. The record handler asks for microphone permission and prepares the platform sound
 * provider. It then starts the recorder, shows a timed popup, and waits for whichever finishes
 * first: the recording or the popup. When the popup is closed with a true result, the recorded
 * file is copied to a uniquely named .wav file whose path is stored on the question. The shared
 * recorder, player and saved path link recording to playback, and visibility toggles swap the
 * record button for the player controls.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using CommonServiceLocator;

using welmeVo.Pages.Views.Popups;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;

using Microsoft.AppCenter.Crashes;

using Plugin.AudioRecorder;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Pages.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddVoiceRecordView : ContentView
    {
        readonly AudioRecorderService audioRecorderService = new AudioRecorderService();

        readonly AudioPlayer audioPlayer = new AudioPlayer();

        string audioFilePath = "";

        public AddVoiceRecordView()
        {
            InitializeComponent();

            // Stopping on silence and stopping after a timeout are both turned off, so the
            // recorder relies on StopRecording being called once the popup closes.
            this.audioRecorderService.StopRecordingOnSilence = false;
            this.audioRecorderService.StopRecordingAfterTimeout = false;
            this.audioRecorderService.TotalAudioTimeout = TimeSpan.FromMinutes(20);
            // Playback ending on its own restores the play button, just as pressing stop does.
            this.audioPlayer.FinishedPlaying += this.AudioPlayer_FinishedPlaying;
        }

        async void btnRecord_Clicked(object sender, EventArgs e)
        {
            var recordingPermitted = await this.AskPermissions(Permission.Microphone);
            if (!recordingPermitted)
            {
                VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "No permission to record sound.", "Close");
                return;
            }


            SurveyViewModel vm = (this.BindingContext as SurveyViewModel);
            ISoundProvider sound = ServiceLocator.Current.GetInstance<ISoundProvider>();
            // Preparation happens outside the try block, but the finally block below still runs
            // FinishRecording after any exception or early return inside it.
            await sound.PrepareForRecording();
            try
            {
                // The outer await covers only the start of recording; the returned inner task
                // completes with the file path when recording stops.
                Task<string> recordingTask = await this.audioRecorderService.StartRecording();

                VoiceRecordPopup popupWindow = new VoiceRecordPopup();
                popupWindow.SetTime(vm.CurrentQuestion.VoiceRecordMaxTime);

                await VMLocator.SurveyViewModel.Page.Navigation.PushPopupAsync(popupWindow);


                // Races the recorder against the popup, whose task result tells whether the user
                // kept the recording.
                var finished = await Task.WhenAny(recordingTask, popupWindow.PopupClosedTask);
                if (finished == recordingTask)
                {
                    VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "Due to user silence, recording is cancelled.", "Close");
                    popupWindow.Close();
                }

                else if (finished == popupWindow.PopupClosedTask)
                {

                    // The recorder is stopped whether the popup was confirmed or cancelled; a
                    // false result simply discards the audio.
                    await this.audioRecorderService.StopRecording();
                    if (popupWindow.PopupClosedTask.Result)
                    {
                        var recordedFile = this.audioRecorderService.GetAudioFilePath();

                        if (recordedFile == null)
                        {
                            VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "Recording cancelled because it does not contain any sound. You might need to give permission for microphone.", "Close");
                            return;
                        }
                        var dirPath = Path.GetDirectoryName(recordedFile);

                        // For example, a recorder file at dir/x.wav is copied to dir/<new
                        // guid>.wav, so the stored answer keeps its own file; any copy failure is
                        // caught and reported below.
                        this.audioFilePath = Path.Combine(dirPath, Guid.NewGuid().ToString() + ".wav");
                        File.Copy(recordedFile, this.audioFilePath);

                        vm.CurrentQuestion.AudioFile = this.audioFilePath;
                        this.btnRecord.IsVisible = false;
                        this.playerContaner.IsVisible = true;
                    }

                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                await VMLocator.SurveyViewModel.Page.DisplayAlert("Error", "We're having issues recording right now, please try again later.", "Close");
            }
            finally
            {
                await sound.FinishRecording();
            }
        }
        /// <summary>
        /// Checks the current status first and requests permission only when it is not granted. It
        /// returns true only for Granted, and any exception yields false.
        /// </summary>
        async Task<bool> AskPermissions(Permission permissionType)
        {
            try
            {
                var results = await CrossPermissions.Current.CheckPermissionStatusAsync(permissionType);

                if (results != PermissionStatus.Granted)
                {
                    results = (await CrossPermissions.Current.RequestPermissionsAsync(new[] { permissionType }))[permissionType];
                }

                if (results == PermissionStatus.Granted)
                {
                    return true;
                }
            }
            catch { }

            return false;
        }
        void AudioPlayer_FinishedPlaying(object sender, EventArgs e)
        {
            this.btnPlay.IsVisible = true;
            this.btnStop.IsVisible = false;
        }
        void btnPlay_Clicked(object sender, EventArgs e)
        {
            // The player container holding this button is shown only after a recording has been
            // saved, so audioFilePath is set by then.
            this.audioPlayer.Play(this.audioFilePath);
            this.btnPlay.IsVisible = false;
            this.btnStop.IsVisible = true;
        }
        void btnStop_Clicked(object sender, EventArgs e)
        {
            this.audioPlayer.Pause();
            this.btnPlay.IsVisible = true;
            this.btnStop.IsVisible = false;
        }
        /// <summary>
        /// Clears the question's audio reference and shows the record button again; the next saved
        /// recording replaces audioFilePath.
        /// </summary>
        void btnDelete_Clicked(object sender, EventArgs e)
        {
            this.btnRecord.IsVisible = true;
            this.playerContaner.IsVisible = false;
            (this.BindingContext as SurveyViewModel).CurrentQuestion.AudioFile = null;
        }
    }
}
