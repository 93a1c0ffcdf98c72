/*
 * Opens the app's main SQLite store, creates every sensor, survey, session and tracking table up
 * front, and exposes thin generic wrappers for querying, inserting, updating and deleting rows.
 * MediaUploader reads user-survey question rows through that connection and uploads each pending
 * audio or video file to the API. On a successful reply it marks the row as sent, saves it, and
 * deletes the local file. The entity classes map sensor samples and survey content to named
 * tables. The sensor entities also turn a row into its JSON model for a given user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using SQLite;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Utils.LocalDatabase
{
    public class Database
    {
        SQLiteAsyncConnection connection;
        public SQLiteAsyncConnection Connection { get; set; }
        /// <summary>
        /// Each CreateTableAsync is waited on before the next, so every table exists when the
        /// constructor returns. storeDateTimeAsTicks stores DateTime columns as integer ticks,
        /// which sort in time order.
        /// </summary>
        public Database(string dbPath)
        {
            connection = new SQLiteAsyncConnection(dbPath, storeDateTimeAsTicks: true);
            connection.CreateTableAsync<DbAccelometerModel>().Wait();
            connection.CreateTableAsync<DbLinearAccelometerModel>().Wait();
            connection.CreateTableAsync<DbGyroModel>().Wait();
            connection.CreateTableAsync<DbLightModel>().Wait();
            connection.CreateTableAsync<DbStepModel>().Wait();
            connection.CreateTableAsync<DbTemperatureModel>().Wait();
            connection.CreateTableAsync<DbUserActivityModel>().Wait();

            connection.CreateTableAsync<DbSurveyModel>().Wait();
            connection.CreateTableAsync<DbQuestionModel>().Wait();
            connection.CreateTableAsync<DbAnswerModel>().Wait();
            connection.CreateTableAsync<DbDisplayStatus>().Wait();
            connection.CreateTableAsync<DbUserSurveyModel>().Wait();
            connection.CreateTableAsync<DbUserProgressModel>().Wait();
            connection.CreateTableAsync<DbUSerSurveyQuestionModel>().Wait();
            connection.CreateTableAsync<DbLocationTracking>().Wait();
            connection.CreateTableAsync<DbUserDeviceSessions>().Wait();
            Connection = connection;


        
        }

        /// <summary>
        /// Returns a lazily built query; nothing runs until a terminal call such as ToListAsync or
        /// FirstOrDefaultAsync.
        /// </summary>
        public AsyncTableQuery<T> GetTableQueryObj<T>() where T : new()
        {
            return connection.Table<T>();
        }

        /// <summary>
        /// Same as GetTableQueryObj but accepts only IEntity rows, so callers can rely on TableName
        /// and ConvertToModel being present.
        /// </summary>
        public AsyncTableQuery<T> GetTableQueryObj2<T>() where T : IEntity, new()
        {
            return connection.Table<T>();
        }
        public Task<List<T>> GetItemsAsync<T>() where T : new()
        {
            return connection.Table<T>().ToListAsync();
        }
        public Task<int> InsertItemAsync<T>(T item) where T : new()
        {
            return connection.InsertAsync(item);
        }
        public Task<int> InsertAllItemsAsync<T>(List<T> items) where T : new()
        {
            return connection.InsertAllAsync(items);
        }
        /// <summary>
        /// Takes the row count, then fetches the row at offset count - 1 of an unsorted query. With
        /// 5 rows it returns the one at offset 4; with none it returns null without a second query.
        /// The count and the fetch are two separate queries.
        /// </summary>
        public async Task<T> LastItemAsync<T>() where T : class, new()
        {
            var count =await connection.Table<T>().CountAsync();

            return count > 0 ? await connection.Table<T>().ElementAtAsync(count- 1) : default(T);
        }

        /// <summary>
        /// The names match the Table attributes of DbSurveyModel, DbQuestionModel and
        /// DbAnswerModel; the three deletes run as separate statements in this order.
        /// </summary>
        public async Task DeleteAllSurveysDataAsync()
        {
            await connection.ExecuteAsync($"DELETE FROM Surveys");
            await connection.ExecuteAsync($"DELETE FROM Questions");
            await connection.ExecuteAsync($"DELETE FROM Answers");
        }

        public Task<int> DeleteAllAsync(string tableName)
        {
            // The name is quoted as an SQL identifier with embedded double quotes doubled, so my"t
            // becomes "my""t" and cannot end the identifier early.
            return connection.ExecuteAsync($"DELETE FROM \"{tableName?.Replace("\"", "\"\"")}\"");
        }

        public Task<int> DeleteItemAsync<T>(T item) where T : new()
        {
            return connection.DeleteAsync(item);
        }
        public Task<int> UpdateItemAsync<T>(T item) where T : new()
        {
            return connection.UpdateAsync(item);
        }
        public Task<int> UpdateAllItemsAsync<T>(List<T> items) where T : new()
        {
            return connection.UpdateAllAsync(items);
        }
    }

    /// <summary>
    /// Uploads recorded answer media for user surveys that already have a server ID. It holds the
    /// Database it is given, using its connection for reads and UpdateItemAsync for the sent flags.
    /// </summary>
    public class MediaUploader
    {
        private readonly Database database;

        public MediaUploader(Database database)
        {
            this.database = database;
        }

        enum UploadFileType
        {
            Audio,
            Video
        }

        /// <summary>
        /// Surveys are handled one at a time in the order returned; rows with ServerID 0 or below
        /// are not touched and stay for a later run.
        /// </summary>
        public async Task UploadAllAsync()
        {
            var userSurveys = await database.Connection.Table<DbUserSurveyModel>().Where(u => u.ServerID > 0).ToListAsync();
            foreach (var userSurvey in userSurveys)
            {
                await UploadAsync(userSurvey);
            }
        }

        /// <summary>
        /// Both question lists are read before any upload, so they reflect the rows at call time.
        /// Audio files go first, then video. An exception from any upload is reported to App Center
        /// and ends this survey's remaining uploads, but UploadAllAsync still moves on to the next
        /// survey.
        /// </summary>
        public async Task UploadAsync(DbUserSurveyModel dbUserSurvey)
        {
            var qtable = database.Connection.Table<DbUSerSurveyQuestionModel>();
            // Only questions with a file path and an unset sent flag qualify, so a file already
            // marked sent is not uploaded again.
            var audioQuestions = await qtable.Where(q => q.UserSurveyID == dbUserSurvey.ID && q.IsAudioFileSent == false && q.AudioFile != null).ToListAsync();
            var videoQuestions = await qtable.Where(q => q.UserSurveyID == dbUserSurvey.ID && q.IsVideoFileSent == false && q.VideoFile != null).ToListAsync();

            try
            {
                foreach (var item in audioQuestions)
                {
                    await UploadFile(dbUserSurvey, item, UploadFileType.Audio);
                }

                // A question with both files takes its audio row copy, so the saved video flag
                // keeps the audio flag just set.
                foreach (var item in videoQuestions)
                {
                    await UploadFile(dbUserSurvey, audioQuestions.FirstOrDefault(a => a.ID == item.ID) ?? item, UploadFileType.Video);
                }
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        async Task UploadFile(DbUserSurveyModel dbUserSurvey, DbUSerSurveyQuestionModel question, UploadFileType uploadFileType)
        {
            var URL = Constants.ApiUrl + "Surveys/SaveFile";
            var fileURL = "";
            var fileTitle = "";

            switch (uploadFileType)
            {
                case UploadFileType.Audio:
                    fileURL = question.AudioFile;
                    break;
                case UploadFileType.Video:
                    fileURL = question.VideoFile;
                    break;
                default:
                    break;
            }

            // The file name sent with the upload is the last segment of the local path; for
            // example, /data/rec/q12.m4a gives q12.m4a.
            fileTitle = System.IO.Path.GetFileName(fileURL);

            // The server identifies the file by the survey's and question's server IDs, not the
            // local row IDs, and FileType is the enum name, "Audio" or "Video".
            var parameters = new Dictionary<string, string> {
                { "UserSurveyID", dbUserSurvey.ServerID.ToString() },  { "QuestionID", question.ServerID.ToString() },
                { "FileType", uploadFileType.ToString() }
            };

            var fileUploadResponse = await Plugin.FileUploader.CrossFileUploader.Current.UploadFileAsync(URL, new Plugin.FileUploader.Abstractions.FilePathItem(fileTitle, fileURL), parameters);
            // Any status other than 200 changes nothing, so the flag stays false and the file is
            // picked up again by the next run.
            if (fileUploadResponse.StatusCode == 200)
            {
                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBase>(fileUploadResponse.Message);
                if (result.Success)
                {
                    switch (uploadFileType)
                    {
                        case UploadFileType.Audio:
                            question.IsAudioFileSent = true;
                            break;
                        case UploadFileType.Video:
                            question.IsVideoFileSent = true;
                            break;
                        default:
                            break;
                    }

                    // The row is saved before the file is deleted; if the save throws, the local
                    // file remains and the exception reaches UploadAsync.
                    await database.UpdateItemAsync(question);

                    // A failed delete is ignored. The row is already marked sent, so the file is
                    // not uploaded again and stays on disk.
                    try
                    {
                        switch (uploadFileType)
                        {
                            case UploadFileType.Audio:
                                System.IO.File.Delete(question.AudioFile);
                                break;
                            case UploadFileType.Video:
                                System.IO.File.Delete(question.VideoFile);
                                break;
                            default:
                                break;
                        }
                    }
                    catch { }
                }
                else
                {
                    // A 200 reply whose body reports failure is logged with the server's error
                    // text and leaves the row unsent.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception(result.ErrorMessage));
                }
            }
        }
    }

    #region Entities

    /// <summary>
    /// Sensor rows get their ID from SQLite on insert. TableName repeats the Table attribute, and
    /// ConvertToModel copies the sample into its JSON model tagged with the given user ID.
    /// </summary>
    [Table("Accelometers")]
    public class DbAccelometerModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string TableName => "Accelometers";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.AccelometerModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                X = X,
                Y = Y,
                Z = Z,
            };
        }
    }

    /// <summary>
    /// Converts to the same AccelometerModel type as DbAccelometerModel.
    /// </summary>
    [Table("LinearAccelometers")]
    public class DbLinearAccelometerModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string TableName => "LinearAccelometers";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.AccelometerModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                X = X,
                Y = Y,
                Z = Z,
            };
        }
    }

    [Table("Gyros")]
    public class DbGyroModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public string TableName => "Gyros";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.GyroModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                X = X,
                Y = Y,
                Z = Z,
            };
        }
    }

    [Table("Lights")]
    public class DbLightModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public float Value { get; set; }
        public string TableName => "Lights";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.LightModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                Value = Value
            };
        }
    }

    [Table("Temps")]
    public class DbTemperatureModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public float Value { get; set; }
        public string TableName => "Temps";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.TemperatureModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                Value = Value
            };
        }
    }

    [Table("Steps")]
    public class DbStepModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public int Steps { get; set; }
        public string TableName => "Steps";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.StepModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                Steps = Steps
            };
        }
    }

    /// <summary>
    /// Activity is stored as text with an integer confidence; ConvertToModel passes both through
    /// unchanged.
    /// </summary>
    [Table("Activity")]
    public class DbUserActivityModel : IEntity
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public DateTime DateUtc { get; set; }
        public string Activity { get; set; }
        public int Confidence { get; set; }
        public string TableName => "Activity";

        public object ConvertToModel(int userId)
        {
            return new welmeVo.Models.JsonModels.UserActivityModel()
            {
                UserId = userId,
                DateUtc = DateUtc,
                Activity = Activity,
                Confidence = Confidence
            };
        }
    }

    /// <summary>
    /// Survey content rows use a plain primary key without AutoIncrement, so the ID must be set
    /// before insert, and inserting an existing ID fails. ConvertToModel throws
    /// NotSupportedException for these rows.
    /// </summary>
    [Table("Surveys")]
    public class DbSurveyModel : IEntity
    {
        public DbSurveyModel()
        {
            Questions = new List<DbQuestionModel>();
        }
        [PrimaryKey]
        public int ID { get; set; }
        public string Name { get; set; }
        public welmeVo.Models.SurveyTypeEnum Type { get; set; }
        public DateTime UnlockDate { get; set; }
        public int Order { get; set; }
        public bool IsRemoved { get; set; }
        /// <summary>
        /// Questions is not a column; it is filled in memory, and stored questions link back only
        /// through DbQuestionModel.SurveyID.
        /// </summary>
        [Ignore]
        public List<DbQuestionModel> Questions { get; set; }
        public string TableName => "Surveys";
        public object ConvertToModel(int userId)
        {
            throw new NotSupportedException();
        }
    }
        
    [Table("Questions")]
    public class DbQuestionModel : IEntity
    {
        public DbQuestionModel()
        {
            Answers = new List<DbAnswerModel>();
        }
        [PrimaryKey]
        public int ID { get; set; }
        public int SurveyID { get; set; }
        public string QuestionText { get; set; }
        public bool IsFirst { get; set; }
        public bool IsLast { get; set; }
        public bool IsRequired { get; set; }
        public int Identifier { get; set; }
        public string NextQuestionExpression { get; set; }
        public int Index { get; set; }
        public welmeVo.Models.QuestionsTypeEnum QuestionType { get; set; }
        public string Image { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public string UnitLabel { get; set; }
        public bool CanRecordAudio { get; set; }
        /// <summary>
        /// sqlite-net stores a TimeSpan column as an integer tick count.
        /// </summary>
        public TimeSpan VoiceRecordMaxTime { get; set; }
        public string Image1 { get; set; }
        public string Image2 { get; set; }
        public int MaxLength { get; set; }
        public bool HasOtherOption { get; set; }
        public int MaxResponseLength { get; set; }
        public string XLabel { get; set; }
        public string YLabel { get; set; }
        public bool IsUserFaceRecorded { get; set; }
        public string VideoUrl { get; set; }
        public bool HasCameraBlurEffect { get; set; }
        public bool HasCameraSilhouetteEffect { get; set; }
        /// <summary>
        /// Answers is kept in memory only; stored answers point back through QuestionID and
        /// SurveyID.
        /// </summary>
        [Ignore]
        public List<DbAnswerModel> Answers { get; set; }
        public string TableName => "Questions";
        public object ConvertToModel(int userId)
        {
            throw new NotSupportedException();
        }
    }
    [Table("Answers")]
    public class DbAnswerModel : IEntity
    {
        [PrimaryKey]
        public int ID { get; set; }
        public int SurveyID { get; set; }
        public int QuestionID { get; set; }
        public string Text { get; set; }
        public int Identifier { get; set; }
        public bool HasPopup { get; set; }
        public bool IsFinished { get; set; }
        public string ImageNormal { get; set; }
        public string ImageSelected { get; set; }
        public string TableName => "Answers";
        public object ConvertToModel(int userId)
        {
            throw new NotSupportedException();
        }
    }
    #endregion
}
