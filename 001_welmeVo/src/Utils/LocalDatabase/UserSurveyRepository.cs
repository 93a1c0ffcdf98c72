/*
 * Keeps completed survey results in the local database and reconciles them with IDs returned by
 * the server. AddUsSur writes a survey row and then its question rows, which point back to that
 * row's local ID, and GetUsSurveyRequestModels rebuilds request models from those rows. After a
 * sync, EnsureUserProgressIsSync gives server IDs to unsynced rows by position and deletes rows
 * that received none, together with their dependent rows. It also edits and persists the user
 * progress list shared through VMLocator.SurveyViewModel.LocalDataManager.
 */
using welmeVo.Models.DbModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Models.JsonModels.Requests;
using Plugin.Settings;
using welmeVo.ViewModel;
using Plugin.FileUploader.Abstractions;
using Plugin.FileUploader;

namespace welmeVo.Utils.LocalDatabase
{
    public class UserSurveyRepository
    {


        private Database Db;

        public UserSurveyRepository(Database db)
        {
            Db = db;
        }

        /// <summary>
        /// The default serverId of 0 selects rows not yet given a server ID; the questions for each
        /// row are loaded one after another.
        /// </summary>
        public async Task<List<UserSurveyResultModel>> GetUsSurveyRequestModels(int serverId = 0)
        {
            List<DbUserSurveyModel> dbUsSurveys = await Db.GetTableQueryObj<DbUserSurveyModel>().Where(s => s.ServerID == serverId).ToListAsync();
            List<UserSurveyResultModel> list = new List<UserSurveyResultModel>();
            foreach (DbUserSurveyModel usSurDbReq in dbUsSurveys)
            {

                list.Add(new UserSurveyResultModel()
                {
                    Id = usSurDbReq.ServerID,
                    BootDetails = JsonConvert.DeserializeObject<List<Models.JsonModels.DeviceBootModel>>(usSurDbReq.BootDetails),
                    CanSaveSurveyProgress = usSurDbReq.CanSaveSurveyProgress,
                    IsInitiatedByNotification = usSurDbReq.IsInitiatedByNotification,
                    NotificationName = usSurDbReq.NotificationName,
                    NotificationReceivedUtcTimeString = usSurDbReq.NotificationReceivedUtcTimeString,
                    Questions = await GetUsQuestions(usSurDbReq.ID),
                    StartTimeUtcString = usSurDbReq.StartTimeUtcString,
                    SurveyID = usSurDbReq.SurveyID,
                    SurveyTypeID = usSurDbReq.SurveyTypeID,
                    UserID = usSurDbReq.UserID
                });
            }
            return list;
        }




        public async Task<List<QuestionReq>> GetUsQuestions(int userSurveyId)
        {
            // Questions are matched on the local survey row ID, and only answer fields are copied
            // back, without the audio or video files.
            return (await Db.GetTableQueryObj<DbUSerSurveyQuestionModel>().Where(s => s.UserSurveyID == userSurveyId).ToListAsync()).Select(q => new QuestionReq
            {
                ID = q.ServerID,
                SelectedAnswerText = q.SelectedAnswerText,
                SelectedAnswerValue = q.SelectedAnswerValue,
                ResponseTimeUtcString = q.ResponseTimeUtcString,
                IsSkipped = q.IsSkipped

            }).ToList();
        }

        public async Task<DbUserSurveyModel> AddUsSur(UserSurveyResultModel req)
        {
           
            var usDbModel = new DbUserSurveyModel();


            usDbModel.IsInitiatedByNotification = req.IsInitiatedByNotification;
            usDbModel.NotificationReceivedUtcTimeString = req.NotificationReceivedUtcTimeString;
            usDbModel.NotificationName = req.NotificationName;
            usDbModel.ServerID = req.Id;
            usDbModel.StartTimeUtcString = req.StartTimeUtcString;
            usDbModel.SurveyID = req.SurveyID;
            usDbModel.SurveyTypeID = req.SurveyTypeID;
            usDbModel.UserID = req.UserID;
            usDbModel.BootDetails = JsonConvert.SerializeObject(req.BootDetails);
            usDbModel.CanSaveSurveyProgress = req.CanSaveSurveyProgress;

            // Must run before InsertQuesions, which relies on usDbModel.ID holding the new row's
            // key once the insert completes.
            await Db.InsertItemAsync(usDbModel);

            await InsertQuesions(req.Questions, usDbModel.ID);

            return usDbModel;
        }

        /// <summary>
        /// An empty list yields an empty insert; a null list makes Select throw
        /// ArgumentNullException.
        /// </summary>
        private async Task InsertQuesions(List<QuestionReq> questions,int userSurID)
        {
            var items= questions.Select(q => new DbUSerSurveyQuestionModel
            {
                ServerID = q.ID,
                UserSurveyID = userSurID,
                SelectedAnswerText = q.SelectedAnswerText,
                SelectedAnswerValue = q.SelectedAnswerValue,
                ResponseTimeUtcString = q.ResponseTimeUtcString,
                IsSkipped = q.IsSkipped,
                AudioFile = (q.AudioFile),
                VideoFile = (q.VideoFile)

            }).ToList();

            await Db.InsertAllItemsAsync(items);
            
        }

        public async Task UpdateUsSur(DbUserSurveyModel item)
        {
            await Db.UpdateItemAsync(item);
        }


        public async void EnsureUserProgressIsSync(SyncDataResponse<DbSurveyModel> response)
        {
            // Returns early when the server added neither user surveys nor progress records.
            if (response.ServerAddedUserSurveysIds.Count == 0 && response.ServerAddedUserProgressIds.Count == 0) return;

            var newDbUsItems = await Db.GetTableQueryObj<DbUserSurveyModel>().Where(u=>u.ServerID == 0).ToListAsync();

            // Pairs IDs with local rows by position: with three local rows and IDs [41, 42], the
            // first two get 41 and 42 and the third stays at 0. Extra IDs are ignored because
            // ElementAtOrDefault returns null.
            for (int i = 0; i < response.ServerAddedUserSurveysIds.Count; i++)
            {
                var id=response.ServerAddedUserSurveysIds.ElementAtOrDefault(i);
                var newDbUsItem = newDbUsItems.ElementAtOrDefault(i);
                if (newDbUsItem != null)
                {
                    newDbUsItem.ServerID = id;
                }
            }

            var lastProgress = VMLocator.SurveyViewModel.LocalDataManager.UserProgresses.GetLastProgressFor();

            int pgressId = response.ServerAddedUserProgressIds.ElementAtOrDefault(0);
            // Only the first returned progress ID is used, and only when it is positive and a last
            // progress exists.
            if (pgressId>0 && lastProgress != null)
            {
                lastProgress.ID = pgressId;
            }

            // The split happens after assignment, so rows still at 0 are the ones the server did
            // not accept.
            var usItemsToDelete = newDbUsItems.Where(u => u.ServerID == 0).ToList();
            var dbItemsToSave = newDbUsItems.Where(u => u.ServerID != 0).ToList();

            //Remove those progress' that are associated with the deleted User Surveys
            foreach (var usItem in usItemsToDelete)
            {
                // Removes the survey's ID from every progress's JSON ID list: "[5,7]" with surId 7
                // becomes "[5]".
                int surId = usItem.SurveyID;
                var progresses = VMLocator.SurveyViewModel.LocalDataManager.UserProgresses
                    .Where(p => JsonConvert.DeserializeObject<List<int>>(p.SurveysIDsString).Contains(surId)).ToList();

                foreach (var progress in progresses)
                {
                    var ids = JsonConvert.DeserializeObject<List<int>>(progress.SurveysIDsString);
                    ids.Remove(surId);
                    progress.SurveysIDsString = JsonConvert.SerializeObject(ids);
                }
            }
           
            // Progress entries still without an ID are dropped, and the remaining list is stored
            // as JSON under the "UserProgresses" setting.
            VMLocator.SurveyViewModel.LocalDataManager.UserProgresses.RemoveAll(p => p.ID == 0);
            var itemsString = JsonConvert.SerializeObject(VMLocator.SurveyViewModel.LocalDataManager.UserProgresses);
            CrossSettings.Current.AddOrUpdateValue("UserProgresses", itemsString);

            // The ServerID values assigned above are only in memory until this update writes them.
            await Db.UpdateAllItemsAsync(dbItemsToSave);
            await DeleteAllAsync(usItemsToDelete);

            if (Device.RuntimePlatform == Device.iOS)
            {
                var mediaUploader = new MediaUploader(Db);
                await mediaUploader.UploadAllAsync();
            }
           
        }

        /// <summary>
        /// Deletes each row's question and progress rows, which reference it through UserSurveyID,
        /// and then the survey row itself, binding usItem.ID to each "?" parameter.
        /// </summary>
        private async Task DeleteAllAsync(List<DbUserSurveyModel> usItemsToDelete)
        {
            foreach (var usItem in usItemsToDelete)
            {
                await Db.Connection.ExecuteAsync("DELETE FROM DbUSerSurveyQuestions WHERE ID IN(SELECT ID FROM DbUSerSurveyQuestions WHERE UserSurveyID=?)", usItem.ID);
                await Db.Connection.ExecuteAsync("DELETE FROM DbUserProgresses WHERE ID IN(SELECT ID FROM DbUserProgresses WHERE UserSurveyID=?)",usItem.ID);
                await Db.Connection.ExecuteAsync("DELETE FROM DbUserSurveyes WHERE ID =?",usItem.ID);
            }
        }

    }

}
