// Stands in for Plugin.AudioRecorder (the phone's microphone and a simple player). The microphone
// hears silence: a recording is a real WAV file of the recorded length in the app's data folder.
// The player plays a WAV file for its length and then raises FinishedPlaying.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using StandIns;

namespace Plugin.AudioRecorder
{
    public class AudioRecorderService
    {
        /// <summary>How long silence may last before a recording stops by itself (when StopRecordingOnSilence).</summary>
        public static TimeSpan AudioSilenceTimeout = TimeSpan.FromSeconds(2);

        public bool StopRecordingOnSilence { get; set; } = true;
        public bool StopRecordingAfterTimeout { get; set; } = true;
        public TimeSpan TotalAudioTimeout { get; set; } = TimeSpan.FromSeconds(30);

        readonly object gate = new object();
        TaskCompletionSource<string> recording;
        DateTime startedUtc;
        string recordedFile;

        string FilePath => Path.Combine(DataStore.DataDir, "ARS_recording.wav");

        /// <summary>The returned task ends with the file's path when the recording ends.</summary>
        public Task<Task<string>> StartRecording()
        {
            TaskCompletionSource<string> current;
            lock (gate)
            {
                if (recording != null) throw new InvalidOperationException("Already recording.");
                current = recording = new TaskCompletionSource<string>();
                startedUtc = DateTime.UtcNow;
                recordedFile = null;
            }
            TimeSpan? stopAfter = StopRecordingOnSilence ? AudioSilenceTimeout : StopRecordingAfterTimeout ? TotalAudioTimeout : (TimeSpan?)null;
            if (stopAfter != null)
                Task.Delay(stopAfter.Value).ContinueWith(_ => Finish(current, true));
            return Task.FromResult(current.Task);
        }

        public Task StopRecording(bool continueProcessing = true)
        {
            Finish(recording, continueProcessing);
            return Task.CompletedTask;
        }

        void Finish(TaskCompletionSource<string> which, bool keep)
        {
            lock (gate)
            {
                if (which == null || which != recording) return;
                recording = null;
                if (keep)
                {
                    Wav.WriteSilence(FilePath, DateTime.UtcNow - startedUtc);
                    recordedFile = FilePath;
                }
            }
            which.TrySetResult(keep ? FilePath : null);
        }

        /// <summary>The last recording's file, or null when nothing was recorded.</summary>
        public string GetAudioFilePath() => recordedFile;
    }

    public class AudioPlayer
    {
        public event EventHandler FinishedPlaying;

        CancellationTokenSource playing;

        /// <summary>Plays the file from its start; a missing or unreadable file throws here.</summary>
        public void Play(string pathToAudioFile)
        {
            var length = Wav.Duration(pathToAudioFile) ?? throw new InvalidDataException("Not a WAV file: " + pathToAudioFile);
            playing?.Cancel();
            playing = new CancellationTokenSource();
            RunToEnd(length, playing.Token);
        }

        public void Pause() => playing?.Cancel();

        async void RunToEnd(TimeSpan length, CancellationToken token)
        {
            try { await Task.Delay(length, token); }
            catch (OperationCanceledException) { return; }
            FinishedPlaying?.Invoke(this, EventArgs.Empty);
        }
    }
}
