using Android.Runtime;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using welmeVo.Droid.Services;
using welmeVo.Services;
using welmeVo.Utils.Services;
using welmeVo.Utils.Services.Implementation;

namespace welmeVo.Droid
{
    /// <summary>
    /// Builds the Autofac container and publishes it through the common ServiceLocator that the
    /// rest of the code resolves from.
    /// </summary>
    public class Autofac
    {
        public static void Initialize()
        {
            // The activity can be created again while the process lives; this guard keeps the
            // first container.
            if (ServiceLocator.IsLocationProviderSet)
                return;

            var builder = new ContainerBuilder();

            // RegisterType with no lifetime gives a new instance on every resolve.
            builder.RegisterType<FFImageService>().As<IFFImageService>();

            builder.RegisterType<DroidAppUsagesService>().As<IAppUsages>();
            builder.RegisterType<DroidAppVersionService>().As<IAppInfo>();
            builder.RegisterType<DroidCallHistoryService>().As<ICallHistory>();
            builder.RegisterType<DroidLocalNotificationService>().As<ILocalNotificationScheduler>();
            builder.RegisterType<DroidSmsHistoryService>().As<ISmsHistory>();
            builder.RegisterType<DroidSoundProvider>().As<ISoundProvider>();
            builder.RegisterType<DroidSqliteFilePathService>().As<ISqliteFilePathService>();
            builder.RegisterType<DroidPlatformInfoService>().As<IPlatformInfoService>();
            builder.RegisterType<DroidLocationTrackingService>().As<ILocationTrackingService>();
            builder.RegisterType<DroidCameraService>().As<ICameraService>();
            builder.RegisterType<AppLocaleSetter>().As<ILocaleSetter>();
            builder.RegisterType<FileService>().As<IFileService>();
            builder.RegisterType<DeviceInstallationService>().As<IDeviceInstallationService>();
            builder.RegisterType<NotificationRegistrationService>().As<INotificationRegistrationService>();
            builder.RegisterType<SessionRecordService>().As<ISessionRecordService>();
            builder.RegisterType<AppSettingsService>().As<IAppSettingsService>();
            // One shared AppWebService, so its Server property is shared by all callers.
            builder.RegisterInstance(new AppWebService()).As<IWebService>();


            IContainer container = builder.Build();
            var autofacSL = new AutofacServiceLocator(container);
            // Must run before anything reads ServiceLocator.Current; AppWebService.Post and
            // MainActivity resolve services through it.
            ServiceLocator.SetLocatorProvider(() => autofacSL);
        }
    }
}
