using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CommonServiceLocator;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using welmeVo.Pages.Views.Popups;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;
using Xamarin.Forms;
using Application = Android.App.Application;

namespace welmeVo.Droid.Services
{
    /// <summary>
    /// GPS tracking for studies with HasLocationTracking. Init asks the user once
    /// (LocationTrackingPopup) and then for the location permission; Run, from the data-collection
    /// service, records each fix as a DbLocationTracking row once the study tracks location and the
    /// user allowed it.
    /// </summary>
    public class DroidLocationTrackingService : Java.Lang.Object, ILocationTrackingService, ILocationListener
    {
        private const string AllowedKey = "IsLocationTrackingAllowed";
        private const int LocationPermissionRequestCode = 2;
        /// <summary>
        /// A new instance comes with each resolve; only the last one that ran listens.
        /// </summary>
        private static DroidLocationTrackingService tracking;
        private Database db;

        public async void Init(INavigation navigation)
        {
            if (!CrossSettings.Current.GetValueOrDefault("HasLocationTracking", false) || CrossSettings.Current.Contains(AllowedKey))
                return;

            var popup = new LocationTrackingPopup();
            await navigation.PushPopupAsync(popup);
            bool allowed = await popup.PopupClosedTask;
            CrossSettings.Current.AddOrUpdateValue(AllowedKey, allowed);
            if (!allowed)
                return;

            // Forms.Context is the activity that initialised Forms (MainActivity).
#pragma warning disable CS0618
            var activity = Xamarin.Forms.Forms.Context as Activity;
#pragma warning restore CS0618
            if (activity != null && ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != Permission.Granted)
                ActivityCompat.RequestPermissions(activity, new[] { Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.AccessCoarseLocation }, LocationPermissionRequestCode);
            Run();
        }

        public void Run()
        {
            if (!CrossSettings.Current.GetValueOrDefault("HasLocationTracking", false) || !CrossSettings.Current.GetValueOrDefault(AllowedKey, false))
                return;

            var locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            if (tracking != null)
                locationManager.RemoveUpdates(tracking);
            tracking = this;
            db = new Database(ServiceLocator.Current.GetInstance<ISqliteFilePathService>().GetFilePath("AppSQLite.db3"));
            // One fix a minute at most, wherever the user is.
            locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 60000, 0, this);
        }

        public async void OnLocationChanged(Location location)
        {
            try
            {
                await db.InsertItemAsync(new DbLocationTracking
                {
                    DateUtc = DateTimeOffset.FromUnixTimeMilliseconds(location.Time).UtcDateTime,
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Altitude = location.Altitude,
                    Speed = location.Speed,
                    HorizontalAccuracy = location.Accuracy,
                    VerticalAccuracy = location.VerticalAccuracyMeters,
                    SpeedAccuracy = location.SpeedAccuracyMetersPerSecond
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
