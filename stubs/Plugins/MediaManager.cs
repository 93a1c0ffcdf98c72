// Stands in for Plugin.MediaManager (core): the phone's media player. Play goes Loading, then
// Buffering and Playing once the media is reachable (a local file that exists, or a URL that
// answers), or Failed; it plays for the length of a local WAV file, else for DefaultDuration (over
// Speed), then goes Stopped and raises MediaItemFinished. Stop ends it early without MediaItemFinished.
// Events come on the SynchronizationContext Play was called on.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using MediaManager.Media;
using MediaManager.Notifications;
using MediaManager.Playback;
using MediaManager.Player;
using StandIns;

namespace MediaManager.Player
{
    public enum MediaPlayerState { Stopped, Loading, Buffering, Playing, Paused, Failed }
}

namespace MediaManager.Video
{
    public enum VideoAspectMode { None, AspectFit, AspectFill }
}

namespace MediaManager.Playback
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(MediaPlayerState state) { State = state; }
        public MediaPlayerState State { get; }
    }
}

namespace MediaManager.Media
{
    public interface IMediaItem { string MediaUri { get; } }

    class MediaItem : IMediaItem
    {
        public MediaItem(string uri) { MediaUri = uri; }
        public string MediaUri { get; }
    }

    public class MediaItemEventArgs : EventArgs
    {
        public MediaItemEventArgs(IMediaItem mediaItem) { MediaItem = mediaItem; }
        public IMediaItem MediaItem { get; }
    }
}

namespace MediaManager.Notifications
{
    public interface INotificationManager { bool Enabled { get; set; } }
}

namespace MediaManager
{
    public interface IMediaManager
    {
        INotificationManager Notification { get; }
        float Speed { get; set; }
        MediaPlayerState State { get; }
        Task<IMediaItem> Play(string uri);
        Task Stop();
        event EventHandler<StateChangedEventArgs> StateChanged;
        event EventHandler<MediaItemEventArgs> MediaItemFinished;
    }

    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new MediaManagerImplementation();
    }

    public static partial class MediaManagerExtensions
    {
        public static bool IsPlaying(this IMediaManager mediaManager) => mediaManager.State == MediaPlayerState.Playing;

        /// <summary>Android side: the player needs nothing from the context here.</summary>
        public static void Init(this IMediaManager mediaManager, object context) { }
    }

    public class MediaManagerImplementation : IMediaManager
    {
        /// <summary>How long media that is not a local WAV file plays.</summary>
        public static TimeSpan DefaultDuration = TimeSpan.FromSeconds(3);
        /// <summary>The time each of Loading and Buffering takes.</summary>
        public static TimeSpan StepDelay = TimeSpan.FromMilliseconds(100);

        static readonly HttpClient Http = new HttpClient();
        CancellationTokenSource current;

        class Notifications : INotificationManager { public bool Enabled { get; set; } = true; }
        public INotificationManager Notification { get; } = new Notifications();
        public float Speed { get; set; } = 1f;
        public MediaPlayerState State { get; private set; }
        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<MediaItemEventArgs> MediaItemFinished;

        void SetState(MediaPlayerState state)
        {
            State = state;
            StateChanged?.Invoke(this, new StateChangedEventArgs(state));
        }

        public async Task<IMediaItem> Play(string uri)
        {
            current?.Cancel();
            var cts = current = new CancellationTokenSource();
            var item = new MediaItem(uri);
            try
            {
                await Task.Delay(StepDelay, cts.Token);
                SetState(MediaPlayerState.Loading);
                var length = await Open(uri, cts.Token);
                if (length == null)
                {
                    SetState(MediaPlayerState.Failed);
                    return item;
                }
                SetState(MediaPlayerState.Buffering);
                await Task.Delay(StepDelay, cts.Token);
                SetState(MediaPlayerState.Playing);
                await Task.Delay(TimeSpan.FromTicks((long)(length.Value.Ticks / (Speed > 0 ? Speed : 1f))), cts.Token);
                SetState(MediaPlayerState.Stopped);
                MediaItemFinished?.Invoke(this, new MediaItemEventArgs(item));
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested) { }
            return item;
        }

        /// <summary>The media's length, or null when it can't be opened.</summary>
        static async Task<TimeSpan?> Open(string uri, CancellationToken token)
        {
            if (uri != null && (uri.StartsWith("http://") || uri.StartsWith("https://")))
            {
                try
                {
                    using (var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, token))
                        return response.IsSuccessStatusCode ? DefaultDuration : (TimeSpan?)null;
                }
                catch (HttpRequestException) { return null; }
            }
            var path = uri != null && uri.StartsWith("file://") ? uri.Substring("file://".Length) : uri;
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            try { return Wav.Duration(path) ?? DefaultDuration; }
            catch (IOException) { return null; }
        }

        public Task Stop()
        {
            current?.Cancel();
            current = null;
            if (State != MediaPlayerState.Stopped) SetState(MediaPlayerState.Stopped);
            return Task.CompletedTask;
        }
    }
}
