using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Plugin.Settings;
using welmeVo.Models.JsonModels;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;

namespace welmeVo.Utils
{
    /// <summary>
    /// Starts the uploads of the data collected on the phone: one TableSyncronizer for each table
    /// the device fills (sensor tables by their flags), the call, SMS and app-usage streams, and
    /// the recorded answer files.
    /// </summary>
    public class DesertaionDataSyncronizer
    {
        readonly Database db;
        readonly List<object> syncronizers = new List<object>();
        readonly Dictionary<string, DateTime> readTimes = new Dictionary<string, DateTime>();

        public bool HasLocation { get; set; }
        public bool HasStepSensor { get; set; }
        public bool HasAccelSensor { get; set; }
        public bool HasLinearAccelSensor { get; set; }
        public bool HasGyroSensor { get; set; }
        public bool HasLightSensor { get; set; }
        public bool HasTempSensor { get; set; }

        public DesertaionDataSyncronizer(Database db)
        {
            this.db = db;
        }

        public void Start()
        {
            if (HasAccelSensor) StartTable<DbAccelometerModel, AccelometerModel>();
            if (HasLinearAccelSensor) StartTable<DbLinearAccelometerModel, AccelometerModel>();
            if (HasGyroSensor) StartTable<DbGyroModel, GyroModel>();
            if (HasLightSensor) StartTable<DbLightModel, LightModel>();
            if (HasTempSensor) StartTable<DbTemperatureModel, TemperatureModel>();
            if (HasStepSensor) StartTable<DbStepModel, StepModel>();
            if (HasLocation) StartTable<DbLocationTracking, LocationTrackingModel>();
            StartTable<DbUserActivityModel, UserActivityModel>();
            StartTable<DbDisplayStatus, DisplayStatusModel>();
            StartTable<DbUserDeviceSessions, UserDeviceSessionModel>();

            StartPhoneData("Calls", from => ServiceLocator.Current.GetInstance<ICallHistory>().GetCalls(from));
            StartPhoneData("Smses", from => ServiceLocator.Current.GetInstance<ISmsHistory>().GetSmses(from));
            StartPhoneData("AppUsages", from => ServiceLocator.Current.GetInstance<IAppUsages>().GetStats(from));

            var audio = new AudioFileSyncronizer(db);
            syncronizers.Add(audio);
            audio.Start();
        }

        void StartTable<T, R>() where T : new()
        {
            var syncronizer = new TableSyncronizer<T, R>(db);
            syncronizers.Add(syncronizer);
            syncronizer.Start();
        }

        /// <summary>
        /// Each stream sends what happened since its last report ("LastReportTime" + id, first the
        /// shared "LastReportTime"); the report time moves on once the server took the data.
        /// </summary>
        void StartPhoneData<T>(string id, Func<DateTime, List<T>> read)
        {
            var syncronizer = new PhoneDataSyncronizer<T>(id)
            {
                GetData = key =>
                {
                    var from = CrossSettings.Current.GetValueOrDefault("LastReportTime" + key,
                        CrossSettings.Current.GetValueOrDefault("LastReportTime", DateTime.Now.AddDays(-1)));
                    readTimes[key] = DateTime.Now;
                    return read(from);
                },
                OnSuccefullDataHandling = key => CrossSettings.Current.AddOrUpdateValue("LastReportTime" + key, readTimes[key])
            };
            syncronizers.Add(syncronizer);
            syncronizer.Start();
        }
    }
}
