// Stands in for Plugin.MediaManager.Forms: VideoView, the Forms view of the media player. Setting
// Source with AutoPlay plays it through CrossMediaManager.Current; State follows the player.
using MediaManager.Player;
using MediaManager.Video;
using Xamarin.Forms;

namespace MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(object), typeof(VideoView),
            propertyChanged: (b, o, n) => { if (((VideoView)b).AutoPlay && !string.IsNullOrEmpty(n?.ToString())) CrossMediaManager.Current.Play(n.ToString()); });
        public static readonly BindableProperty VideoAspectProperty = BindableProperty.Create(nameof(VideoAspect), typeof(VideoAspectMode), typeof(VideoView), VideoAspectMode.AspectFit);
        public static readonly BindableProperty ShowControlsProperty = BindableProperty.Create(nameof(ShowControls), typeof(bool), typeof(VideoView), true);
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoView), true);
        static readonly BindablePropertyKey StatePropertyKey = BindableProperty.CreateReadOnly(nameof(State), typeof(MediaPlayerState), typeof(VideoView), MediaPlayerState.Stopped);
        public static readonly BindableProperty StateProperty = StatePropertyKey.BindableProperty;

        public VideoView()
        {
            State = CrossMediaManager.Current.State;
            CrossMediaManager.Current.StateChanged += (s, e) => State = e.State;
        }

        public object Source { get => GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public VideoAspectMode VideoAspect { get => (VideoAspectMode)GetValue(VideoAspectProperty); set => SetValue(VideoAspectProperty, value); }
        public bool ShowControls { get => (bool)GetValue(ShowControlsProperty); set => SetValue(ShowControlsProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public MediaPlayerState State { get => (MediaPlayerState)GetValue(StateProperty); internal set => SetValue(StatePropertyKey, value); }
    }
}
