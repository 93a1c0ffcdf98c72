using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Gms.Common;
using Android.Media;
using Android.Provider;
using FFImageLoading;
using Plugin.Settings;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Services;
using welmeVo.Utils.Services;

namespace welmeVo.Droid.Services
{
    /// <summary>
    /// Version name and version code of the installed package.
    /// </summary>
    public class DroidAppVersionService : IAppInfo
    {
        public string GetVersion()
        {
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).VersionName;
        }

        public string GetBuildNumber()
        {
            return Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0).LongVersionCode.ToString();
        }
    }

    public class DroidPlatformInfoService : IPlatformInfoService
    {
        public string OS => "Android";
    }

    /// <summary>
    /// Databases live in the app's private files folder.
    /// </summary>
    public class DroidSqliteFilePathService : ISqliteFilePathService
    {
        public string GetFilePath(string filename)
        {
            return Path.Combine(Application.Context.FilesDir.AbsolutePath, filename);
        }
    }

    /// <summary>
    /// Downloaded media (question videos) are kept in the app's private files folder.
    /// </summary>
    public class FileService : IFileService
    {
        public string CreatePathForNewFile(string fileName)
        {
            return Path.Combine(Application.Context.FilesDir.AbsolutePath, fileName);
        }
    }

    /// <summary>
    /// Loads the image into FFImageLoading's cache, downsampled to the given width, so the
    /// survey shows it offline later.
    /// </summary>
    public class FFImageService : IFFImageService
    {
        public Task DownloadAndCacheImage(string url, int downsampleSize)
        {
            return ImageService.Instance.LoadUrl(url).DownSample(downsampleSize).PreloadAsync();
        }
    }

    /// <summary>
    /// Plays sounds shipped in the app's Assets; the task ends when the sound has played.
    /// Android needs no audio session switch around a recording.
    /// </summary>
    public class DroidSoundProvider : ISoundProvider
    {
        public Task PlaySoundAsync(string filename)
        {
            var played = new TaskCompletionSource<bool>();
            var player = new MediaPlayer();
            player.SetDataSource(Application.Context.Assets.OpenFd(filename));
            player.Completion += (s, e) =>
            {
                player.Release();
                played.TrySetResult(true);
            };
            player.Prepare();
            player.Start();
            return played.Task;
        }

        public Task PrepareForRecording()
        {
            return Task.CompletedTask;
        }

        public Task FinishRecording()
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Records the user's face with the front camera and the microphone into an mp4 in the files
    /// folder. The recorder is static because each resolve gives a new service instance.
    /// </summary>
    public class DroidCameraService : ICameraService
    {
        private static MediaRecorder recorder;
        private static string filePath;

        public Task StartRecording()
        {
            if (recorder != null)
                return Task.CompletedTask;

            filePath = Path.Combine(Application.Context.FilesDir.AbsolutePath, $"{Guid.NewGuid()}.mp4");
            recorder = new MediaRecorder();
            recorder.SetVideoSource(VideoSource.Camera);
            recorder.SetAudioSource(AudioSource.Camcorder);
            recorder.SetOutputFormat(OutputFormat.Mpeg4);
            recorder.SetVideoEncoder(VideoEncoder.H264);
            recorder.SetAudioEncoder(AudioEncoder.Aac);
            // The front camera is mounted rotated in portrait.
            recorder.SetOrientationHint(270);
            recorder.SetOutputFile(filePath);
            recorder.Prepare();
            recorder.Start();
            return Task.CompletedTask;
        }

        public string StopRecording()
        {
            if (recorder == null)
                return null;

            recorder.Stop();
            recorder.Release();
            recorder = null;
            return filePath;
        }
    }

    /// <summary>
    /// The device as the push registration sees it: the FCM token that MyFirebaseMessagingService
    /// keeps in settings, and the Android id as installation id.
    /// </summary>
    public class DeviceInstallationService : IDeviceInstallationService
    {
        public string Token
        {
            get => CrossSettings.Current.GetValueOrDefault(Constants.PUSH_DEVICE_TOKEN_KEY, string.Empty);
            set => CrossSettings.Current.AddOrUpdateValue(Constants.PUSH_DEVICE_TOKEN_KEY, value);
        }

        public bool NotificationsSupported =>
            GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(Application.Context) == ConnectionResult.Success;

        public string GetDeviceId()
        {
            return Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public DeviceInstallation GetDeviceInstallation(params string[] tags)
        {
            if (!NotificationsSupported)
                throw new Exception("Google Play Services are not available on this device.");

            if (string.IsNullOrWhiteSpace(Token))
                throw new Exception("Unable to resolve token for FCM.");

            var installation = new DeviceInstallation
            {
                InstallationId = GetDeviceId(),
                Platform = "fcm",
                PushChannel = Token
            };
            installation.Tags.AddRange(tags);
            return installation;
        }
    }
}
