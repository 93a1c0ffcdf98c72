using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using welmeVo.Controls;
using welmeVo.Droid.Services;
using welmeVo.Droid.Utils;
using welmeVo.Events;
using welmeVo.Models.JsonModels;
using welmeVo.Services;
using welmeVo.Utils.Services;
using welmeVo.ViewModel;
using FFImageLoading;
using FFImageLoading.Config;
using FFImageLoading.Forms.Platform;
using MediaManager;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Plugin.Settings;
using Rg.Plugins.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Android.App.Application;
using Platform = Xamarin.Essentials.Platform;

using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using View = Android.Views.View;

namespace welmeVo.Droid
{
    /// <summary>
    /// SingleTop: a notification tap while this activity is on top arrives in OnNewIntent rather
    /// than in a new activity, so both paths read the tap extras. Size and orientation changes do
    /// not recreate the activity.
    /// </summary>
    [Activity(Label = "welmeVo", Icon = "@drawable/icon", LaunchMode = LaunchMode.SingleTop,
  ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation)]
    public class MainActivity : FormsApplicationActivity
    {
        private BootOffCompletedService bootOffReciver;
        protected override void OnCreate(Bundle bundle)
        {
            

            // The plugins and Forms are initialised before LoadApplication builds the shared app.
            base.OnCreate(bundle);
            Rg.Plugins.Popup.Popup.Init(this);
            MediaManagerExtensions.Init(CrossMediaManager.Current, this);
            CrossCurrentActivity.Current.Init(this, bundle);
            Platform.Init(this, bundle);
            Forms.Init(this, bundle);

            Autofac.Initialize();
            InitFFImageLoadingComponent();

            // Tap data is written to settings before the shared App is created.
            CheckHasClickedNotification(Intent);
            // On API 26+ a notification only plays the custom tone if its channel exists before it
            // is posted.
            CreateNsChannels();
            LoadApplication(new App());

            // The login view model calls these: the permission prompt follows login, and push
            // registration and the service follow the main page.
            VMLocator.LoginVM.MainPageOnLoaded = MainPageOnLoaded;
            VMLocator.LoginVM.OnLoginSuccess = OnLoginSuccess;
            CrossCurrentActivity.Current.Init(this, bundle);
            bootOffReciver = new BootOffCompletedService();
            // Listens for the system shutdown broadcast.
            RegisterReceiver(bootOffReciver, new IntentFilter("android.intent.action.ACTION_SHUTDOWN"));
        }

        protected override void OnDestroy()
        {
            UnregisterReceiver(bootOffReciver);
            base.OnDestroy();
        }

        /// <summary>
        /// Three kinds of extras are checked in order; only the first match is handled.
        /// </summary>
        private void CheckHasClickedNotification(Intent intent)
        {
            if (intent.HasExtra("notificationIdentifier"))
            {
                string notIdentifier = intent.GetStringExtra("notificationIdentifier");
                // notificationDate must be present and parse under en-US rules, or DateTime.Parse
                // throws. The clock value is kept and only marked UTC, e.g. "04/03/2024 14:05:00"
                // is 3 April 14:05 UTC.
                DateTime notificationDate = DateTime.SpecifyKind(DateTime.Parse(intent.GetStringExtra("notificationDate"), new CultureInfo("en-US")), DateTimeKind.Utc);
                CrossSettings.Current.AddOrUpdateValue(Constants.Notification_ID_FROM_NOTOIFICATION, notIdentifier);
                CrossSettings.Current.AddOrUpdateValue(Constants.SURVEY_NOTOIFICATION_RECEIVE_TIME, notificationDate);
            }
            else if (intent.HasExtra("annoncId"))
            {
                string annoncId = intent.GetStringExtra("annoncId");
               
                CrossSettings.Current.AddOrUpdateValue(Constants.AnnounID_From_RemoteNOTOIFICATION, annoncId);
                // If the Forms app already exists, the announcement opens now; the id stays in
                // settings either way.
                if (Xamarin.Forms.Application.Current!=null)
                {
                    App.OpenAnnouncementPage();
                }
                else
                {
                    CrossSettings.Current.AddOrUpdateValue(Constants.AnnounID_From_RemoteNOTOIFICATION, annoncId);
                }
            }
            else if (intent.HasExtra("action") && intent.GetStringExtra("action") == "announcement")
            {
                string annoncId = intent.GetStringExtra("id");
                CrossSettings.Current.AddOrUpdateValue(Constants.AnnounID_From_RemoteNOTOIFICATION, annoncId);
            }

        }

        /// <summary>
        /// Asks once per install: the flag is set before the request, so a denied or dismissed
        /// prompt is never repeated. Below API 23 permissions are granted at install time.
        /// </summary>
        private void CheckPermissions()
        {
            var currentBuild = Build.VERSION.SdkInt;
            if (currentBuild < BuildVersionCodes.M)
                return;

            if (CrossSettings.Current.GetValueOrDefault("isPermissionAsked", false))
                return;

            CrossSettings.Current.AddOrUpdateValue("isPermissionAsked", true);

            List<string> permissions = new List<string>();
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                permissions.Add(Android.Manifest.Permission.WriteExternalStorage);
            // ActivityRecognition is a runtime permission only from API 29.
            if (currentBuild >= BuildVersionCodes.Q && AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ActivityRecognition) != Permission.Granted)
                permissions.Add(Android.Manifest.Permission.ActivityRecognition);
            if (AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                permissions.Add(Android.Manifest.Permission.PostNotifications);
            // Results come back to OnRequestPermissionsResult with request code 1.
            if (permissions.Any())
                ActivityCompat.RequestPermissions(this, permissions.ToArray(), 1);
        }

        private async Task OnLoginSuccess()
        {
            await Task.Delay(1000);
            CheckPermissions();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckHasClickedNotification(intent);
            // A reminder tapped while the app runs opens its survey now (App.OnResume does not on Android).
            if (intent.HasExtra("notificationIdentifier"))
                App.OpenSurveyPage();
        }

        /// <summary>
        /// async void: exceptions here do not reach the caller.
        /// </summary>
        private async void MainPageOnLoaded()
        {
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IAppUsages>().NotifyEnableStats();


            // After 6 s, registration runs on a thread-pool thread without being awaited, and the
            // service starts at once.
            await Task.Delay(6000);
            Task.Run(()=>SendTokenToAzure());
            StartDataCollectionService(this);
        }


        /// <summary>
        /// NewTask lets a non-activity context start it. On API 26+ a service started this way must
        /// call StartForeground soon or the system stops the app.
        /// </summary>
        public static void StartDataCollectionService(Context context)
        {
            Intent serviceIntent = new Intent(context, typeof(BackgroundDataCollectionService));
            serviceIntent.AddFlags(ActivityFlags.NewTask);
            AndroidX.Core.Content.ContextCompat.StartForegroundService(context, serviceIntent);
        }

        /// <summary>
        /// async void: a failure in RegisterDeviceAsync is not caught here.
        /// </summary>
        private async void SendTokenToAzure()
        {
            await CommonServiceLocator.ServiceLocator.Current.GetInstance<INotificationRegistrationService>().RegisterDeviceAsync();
        }

        private void InitFFImageLoadingComponent()
        {
            var config = new Configuration()
            {
                FadeAnimationEnabled = false,
                  
            };

            ImageService.Instance.Initialize(config);
            CachedImageRenderer.Init(enableFastRenderer: false);
        }

        public override void OnBackPressed()
        {
            Popup.SendBackPressed(base.OnBackPressed);
        }
        private void CreateNsChannels()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                var defaultSoundUri = Android.Net.Uri.Parse(string.Format("{0}://{1}/{2}", ContentResolver.SchemeAndroidResource, PackageName, Resource.Raw.notification_tone));
                var attributes = new AudioAttributes.Builder()
                                .SetContentType(AudioContentType.Sonification)
                                .SetUsage(AudioUsageKind.Notification)
                                .Build();
                // A channel's sound and importance cannot be changed once it is created, so
                // changing them needs a new channel id. Notifications must use this id to get this
                // sound.
                var notificationChannel = new NotificationChannel("welmevo_ns_channel_03", "Start Survey Notifications", NotificationImportance.High);
                notificationChannel.SetSound(defaultSoundUri, attributes);
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
        }


        /// <summary>
        /// Forwards results to the Permissions plugin and Essentials so their pending requests
        /// complete.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            
            PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

        }


    }

    /// <summary>
    /// Renders ShapeView2 with a native Shape2 that redraws its circle on property changes.
    /// </summary>
    public class CircleShapeRenderer2 : ViewRenderer<welmeVo.Controls.ShapeView2, Shape2>
    {
        private Shape2 shapeControl;
        public CircleShapeRenderer2() : base()
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<welmeVo.Controls.ShapeView2> e)
        {
            base.OnElementChanged(e);

            // Only the first attach to an element builds the native view.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            shapeControl = new Shape2(Resources.DisplayMetrics.Density, Context)
            {
                ShapeView = Element
            };

            SetNativeControl(shapeControl);
        }
        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Percentage and TextColor changes both redraw the circle.
            if (e.PropertyName == ShapeView2.IndicatorPercentageProperty.PropertyName)
            {
                shapeControl.DrawCircleProgress();
            }
            if(e.PropertyName == "TextColor")
            {
                shapeControl.DrawCircleProgress();
            }
        }
    }
}
