/*
 * Tracks recording sessions per device model as an append-only log in the main SQLite database.
 * Starting inserts a row with Status 1, and stopping inserts a row with Status 0. Whether a
 * session is running is decided by the newest row for the current device model, so the state
 * survives app restarts.
 */
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Utils.Exceptions.SessionRecordService;
using welmeVo.Utils.LocalDatabase;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace welmeVo.Utils.Services.Implementation
{
    public class SessionRecordService : ISessionRecordService
    {
        #region Private Properties

        private welmeVo.Utils.LocalDatabase.Database _localDb;
        private welmeVo.Utils.LocalDatabase.Database LocalDb
        {
            get
            {
                if (_localDb == null)
                {
                    var dbpath = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISqliteFilePathService>();
                    _localDb = new welmeVo.Utils.LocalDatabase.Database(dbpath.GetFilePath("AppSQLite.db3"));
                }
                return _localDb;
            }
        }

        private string DeviceModel
        {
            get
            {
                return DeviceInfo.Model;
            }
        }

        #endregion

        #region ISessionRecordService

        /// <summary>
        /// Each read starts a new query against the database.
        /// </summary>
        public Task<bool> IsRecording
        {
            get { return GetCurrentRecordingStatus(); }
        }

        public async Task StartSession(string name)
        {
            if (!await IsRecording)
            {
                if (string.IsNullOrWhiteSpace(name))
                    throw new SessionException("Please enter a name.");

                // TimeStamp is UTC and stored as ticks, so the newest row is the one that orders
                // first in GetLastRecordingSessionRecord.
                await LocalDb.InsertItemAsync(new DbUserDeviceSessions() { Name = name, TimeStamp = DateTime.UtcNow, Status = 1, DeviceModel = DeviceModel });
            }
            else
            {
                throw new SessionException("Session already started.");
            }
        }

        public async Task StopSession()
        {
            if (await IsRecording)
            {
                var lastSessionRecord = await GetLastRecordingSessionRecord();
                // The stop row reuses the started session's name so both rows of a session share
                // it; UNKNOWN is used only if no row is found.
                await LocalDb.InsertItemAsync(new DbUserDeviceSessions() { Name = lastSessionRecord?.Name ?? "UNKNOWN", TimeStamp = DateTime.UtcNow, Status = 0, DeviceModel = DeviceModel });
            }
            else
            {
                throw new SessionException("Session not started yet");
            }
        }

        #endregion

        #region Private Methods

        private async Task<bool> GetCurrentRecordingStatus()
        {
            var lastSessionRecord = await GetLastRecordingSessionRecord();
            if (lastSessionRecord != null && lastSessionRecord.Status == 1)
                return true;
            return false;
        }

        private Task<DbUserDeviceSessions> GetLastRecordingSessionRecord()
        {
            // Sorting is written before filtering, but sqlite-net builds one query with both. This
            // picks the latest row for this device model and ignores rows from other models.
            return LocalDb.GetTableQueryObj<DbUserDeviceSessions>().OrderByDescending(x => x.TimeStamp).Where(x=>x.DeviceModel == DeviceModel).FirstOrDefaultAsync();
        }


        #endregion
    }
}
