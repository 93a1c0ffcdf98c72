/*
 * Keeps surveys, with their questions and answers, in the local SQLite database, and rebuilds
 * question response models from those rows. The sync, insert and update paths work in two stages.
 * First they stamp each question with its survey ID and zero-based position and stamp each answer
 * with its question and survey IDs, starting image and video downloads along the way. Then they
 * write answers, questions and survey rows, and report success only when every write count
 * matches. Batch writes go through InsertOrReplaceAllAsync, which looks up existing IDs in chunks
 * of 200 and splits the items into updates and inserts. Read paths fetch a question row, load its
 * answers by question ID and pass both to ToQuestionModel, which picks the response type from the
 * question type.
 */
using CommonServiceLocator;
using welmeVo.Models;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Services;
using welmeVo.Utils.Extensions;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Constants = welmeVo.Models.Constants;

namespace welmeVo.Utils.LocalDatabase
{
    public class SurveyRepository
    {
        /// <summary>
        /// The database wrapper given to the constructor. Every query and write in this class goes
        /// through it or its Connection.
        /// </summary>
        private Database Db;

        public SurveyRepository(Database db)
        {
            Db = db;
        }

        /// <summary>
        /// Applies a survey list in order: removed surveys are deleted, surveys whose ID is already
        /// stored are replaced, and the rest are inserted. It stops at the first replace or insert
        /// that fails and returns false, leaving later surveys unprocessed. An empty list returns
        /// true.
        /// </summary>
        public async Task<bool> SyncSurveys(List<DbSurveyModel> newSurveys)
        {
            var syncResult = true;
            foreach (var newSurvey in newSurveys)
            {
                // A delete never changes syncResult, so a list made only of removed surveys
                // returns true.
                if (newSurvey.IsRemoved)
                {
                    await DeleteSurvey(newSurvey);
                }
                else
                {
                    var oldSurvey = await Db.GetTableQueryObj<DbSurveyModel>()
                        .Where(s => s.ID == newSurvey.ID)
                        .FirstOrDefaultAsync();

                    if (oldSurvey != null)
                    {
                        syncResult = await UpdateSurvey(oldSurvey, newSurvey);
                    }
                    else
                    {
                       syncResult = await InsertSurvey(newSurvey);
                    }
                    if(!syncResult)
                    {
                        break;
                    }
                }
            }
            return syncResult;
        }

        /// <summary>
        /// Replacement is a full delete of the old survey's answers, questions and row, followed by
        /// a fresh insert of the new survey. The result reflects only the insert.
        /// </summary>
        public async Task<bool> UpdateSurvey(DbSurveyModel oldSurvey, DbSurveyModel newSurvey)
        {
            await DeleteSurvey(oldSurvey);
            return await InsertSurvey(newSurvey);           
        }

        /// <summary>
        /// Returns true only when the answer count, the question count and the single survey row
        /// all match what was written. A survey with no questions writes just its own row.
        /// </summary>
        public async Task<bool> InsertSurvey(DbSurveyModel survey)
        {
            var answersList = new List<DbAnswerModel>();
            // Index is each question's zero-based position in survey.Questions. GetFirstQuestion
            // accepts Index 0 as a first question.
            var index = 0;

            foreach (var question in survey.Questions)
            {
                question.SurveyID = survey.ID;  
                question.Index = index;
                // The image downloads are started without being awaited. The video download runs
                // synchronously before the loop continues.
                SaveQuestionImages(question);
                SaveVideoQuestion(question);

                foreach (var answer in question.Answers)
                {
                    // Answers take the question's ID as it already stands, so question IDs must be
                    // set in the incoming data.
                    answer.QuestionID = question.ID;
                    answer.SurveyID = survey.ID;
                    answersList.Add(answer);
                    SaveAnswerImages(answer);
                }

                index++;
            }

            // Answers are written first, then questions, then the survey row. Each batch is split
            // into updates and inserts by existing ID.
            var ansInsResult = await this.InsertOrReplaceAllAsync(answersList);
            var questionInsResult = await this.InsertOrReplaceAllAsync(survey.Questions);
            var surInsResult = await Db.Connection.InsertOrReplaceAsync(survey);
            return (ansInsResult == answersList.Count && questionInsResult == survey.Questions.Count && surInsResult == 1);
        }

        /// <summary>
        /// Deletes children before the parent: answers with this SurveyID, then its questions, then
        /// the survey row. An unknown ID simply deletes nothing.
        /// </summary>
        public async Task DeleteSurvey(DbSurveyModel survey)
        {
            await Db.Connection.ExecuteAsync("DELETE FROM Answers WHERE ID IN(SELECT ID FROM Answers WHERE SurveyID=?) ", survey.ID);
            await Db.Connection.ExecuteAsync("DELETE FROM Questions WHERE ID IN(SELECT ID FROM Questions WHERE SurveyID=?) ", survey.ID);
            await Db.Connection.ExecuteAsync("DELETE FROM Surveys WHERE ID =?", survey.ID);
        }

        /// <summary>
        /// Batch form of InsertSurvey. It stamps every question and answer of all surveys, then
        /// writes all answers, all questions and all survey rows in three batches instead of one
        /// set per survey.
        /// </summary>
        public async Task<bool> InsertSurveys(List<DbSurveyModel> newSurveys)
        {
            var answersList = new List<DbAnswerModel>();
            // This flat list holds the same question objects as the surveys, so the SurveyID and
            // Index stamped in the loop below are present when it is written.
            var questions = newSurveys.SelectMany(s => s.Questions).ToList();

            foreach (var survey in newSurveys)
            {
                // Index restarts at 0 for each survey, so every survey has its own position-0
                // question.
                var index = 0;

                foreach (var question in survey.Questions)
                {
                    question.SurveyID = survey.ID;
                    question.Index = index;
                    SaveQuestionImages(question);                   
                    SaveVideoQuestion(question);

                    foreach (var answer in question.Answers)
                    {
                        answer.QuestionID = question.ID;
                        answer.SurveyID = survey.ID;
                        answersList.Add(answer);
                        SaveAnswerImages(answer);
                    }

                    index++;
                }
            }

            var ansInsResult = await this.InsertOrReplaceAllAsync(answersList);
            var questionInsResult = await this.InsertOrReplaceAllAsync(questions);
            var surInsResult = await this.InsertOrReplaceAllAsync(newSurveys);
            // For example, two surveys with 3 and 2 questions of 4 answers each need counts of 20,
            // 5 and 2 to return true.
            return (ansInsResult == answersList.Count && questionInsResult == questions.Count && surInsResult == newSurveys.Count);
        }

        /// <summary>
        /// Updates only the survey rows and leaves stored questions and answers as they are.
        /// Returns true when the update count equals the list size.
        /// </summary>
        public async Task<bool> UpdateOnlySurveys(List<DbSurveyModel> newSurveys)
        {
            return await Db.UpdateAllItemsAsync(newSurveys) == newSurveys.Count;
        }

        /// <summary>
        /// Splits items into those whose ID already has a row, which are updated, and new ones,
        /// which are inserted, then returns the sum of both counts. An empty list writes nothing
        /// and returns 0.
        /// </summary>
        private async Task<int> InsertOrReplaceAllAsync<T>(List<T> items) where T : IEntity , new()
        {
            var resultCount = 0;
     
            var ids = items.Select(a => a.ID).ToList();
            var allExistingIds = new List<int>();
            // IDs are checked in chunks of 200 so each IN query stays bounded. For 450 IDs, parts
            // is 2 and the loop runs 3 times, over 200, 200 and 50 IDs. For 400 IDs, the third
            // chunk is empty and the Any check skips it.
            var parts =  ids.Count / 200;
            if(parts > 0)
            {
                for (var i = 0; i < parts + 1; i++)
                {
                    var part = ids.Skip(i * 200).Take(200).ToList();
                    if (part.Any())
                    {
                        var existingIdsInPart = await GetExistingIds<T>(part);
                        allExistingIds.AddRange(existingIdsInPart);
                    }                  
                }  
            }else
            {
                // Fewer than 200 IDs are checked in a single query.
                var existingIdsInPart = await GetExistingIds<T>(ids);
                allExistingIds.AddRange(existingIdsInPart);
            }
            

            // Items with the same ID always land in the same batch, since the split depends only
            // on the ID.
            var itemsToUpdate = items.Where(a => allExistingIds.Contains(a.ID)).ToList();
            var itemsToAdd = items.Where(a => !allExistingIds.Contains(a.ID)).ToList();

            if (itemsToUpdate.Any())
            {
                var count = await Db.UpdateAllItemsAsync(itemsToUpdate);
                resultCount = count;
            }

            if (itemsToAdd.Any())
            {
                var count = await Db.InsertAllItemsAsync(itemsToAdd);
                resultCount += count;
            }

            return resultCount;
        }

        /// <summary>
        /// Returns the subset of ids that already have rows in T's table. Only answers, questions
        /// and surveys are handled. For any other T the result stays empty, so every item is
        /// treated as new.
        /// </summary>
        private async Task<List<int>> GetExistingIds<T>(List<int> ids) where T : IEntity, new()
        {
            var result = new List<int>();
            if (typeof(T) == typeof(DbAnswerModel))
            {
                result = (await Db.GetTableQueryObj2<DbAnswerModel>()
                           .Where(a => ids.Contains(a.ID))
                           .ToListAsync()).Select(a => a.ID).ToList();
            }
            if (typeof(T) == typeof(DbQuestionModel))
            {
                result = (await Db.GetTableQueryObj2<DbQuestionModel>()
                                  .Where(a => ids.Contains(a.ID))
                                  .ToListAsync()).Select(a => a.ID).ToList();
            }
            if (typeof(T) == typeof(DbSurveyModel))
            {
                result = (await Db.GetTableQueryObj2<DbSurveyModel>()
                                  .Where(a => ids.Contains(a.ID))
                                  .ToListAsync()).Select(a => a.ID).ToList();
            }

            return result;
        }

        /// <summary>
        /// Picks a question of this survey that is flagged IsFirst or sits at Index 0, and returns
        /// it with its answers, or null when none matches. No ordering is applied, so when several
        /// rows match, the first row the database returns wins.
        /// </summary>
        public async Task<BaseQuestionRes> GetFirstQuestion(int surveyId)
        {
            var dbQuestion = await Db.GetTableQueryObj<DbQuestionModel>()
                                     .Where(q => q.SurveyID == surveyId && (q.IsFirst == true || q.Index == 0))
                                     .FirstOrDefaultAsync();

            if (dbQuestion != null)
            {
                var dbAnswers = await Db.GetTableQueryObj<DbAnswerModel>()
                                        .Where(q => q.QuestionID == dbQuestion.ID)
                                        .ToListAsync();
                var question = ToQuestionModel(dbQuestion, dbAnswers);
                return question;
            }
            return null;
        }

        /// <summary>
        /// Looks up a question by local ID in any survey. Returns null when no row has that ID.
        /// </summary>
        public async Task<BaseQuestionRes> GetQuestionByID(int Id)
        {
            var dbQuestion = await Db.GetTableQueryObj<DbQuestionModel>()
                                     .Where(q => q.ID == Id)
                                     .FirstOrDefaultAsync();

            if (dbQuestion != null)
            {
                var dbAnswers = await Db.GetTableQueryObj<DbAnswerModel>()
                                        .Where(q => q.QuestionID == dbQuestion.ID)
                                        .ToListAsync();
                var question = ToQuestionModel(dbQuestion, dbAnswers);
                return question;
            }
            return null;
        }

        /// <summary>
        /// Matches the question's Identifier within the survey, not its ID. Returns null when no
        /// question of the survey has that Identifier.
        /// </summary>
        public async Task<BaseQuestionRes> GetNextQuestion(int surveyId, int nextIdentifier)
        {
            var dbQuestion = await Db.GetTableQueryObj<DbQuestionModel>()
                                     .Where(q => q.SurveyID == surveyId &&  q.Identifier == nextIdentifier)
                                     .FirstOrDefaultAsync();
            
            if (dbQuestion != null)
            {
                var dbAnswers = await Db.GetTableQueryObj<DbAnswerModel>()
                                        .Where(q => q.QuestionID == dbQuestion.ID)
                                        .ToListAsync();
                var question = ToQuestionModel(dbQuestion, dbAnswers);
                return question;
            }
            return null;
        }

        /// <summary>
        /// Loads every question of the survey whose Identifier is in nextIds, then runs one answer
        /// query per question. Results follow the database's row order, not the order of nextIds,
        /// and identifiers with no question are simply absent.
        /// </summary>
        public async Task<List<BaseQuestionRes>> GetNextQuestions(int surveyId, List<int> nextIds)
        {
            var listResult = new List<BaseQuestionRes>();
            var dbQuestions = await Db.GetTableQueryObj<DbQuestionModel>()
                                      .Where(q => q.SurveyID == surveyId && nextIds.Contains(q.Identifier))
                                      .ToListAsync();
            foreach (var dbQuestion in dbQuestions)
            {
                var dbAnswers = await Db.GetTableQueryObj<DbAnswerModel>()
                                        .Where(q => q.QuestionID == dbQuestion.ID)
                                        .ToListAsync();
                var question = ToQuestionModel(dbQuestion, dbAnswers);
                listResult.Add(question);
            }
            return listResult;
        }

        /// <summary>
        /// Counts the stored question rows for the survey. An unknown survey gives 0.
        /// </summary>
        public async Task<int> GetQuestionsCount(int surveyId)
        {
            return await Db.GetTableQueryObj<DbQuestionModel>().Where(q => q.SurveyID == surveyId).CountAsync();
        }

        /// <summary>
        /// Builds the response model for a question row. The selection types (radio, checkbox,
        /// their image-list forms and the category slider) share a path that copies the answers and
        /// the optional other option. Every other handled type gets its own model with its
        /// type-specific fields, and the shared question fields are copied last.
        /// </summary>
        public BaseQuestionRes ToQuestionModel(DbQuestionModel dbQuestion, List<DbAnswerModel> dbAnswers)
        {
            BaseQuestionRes result = null;
            BaseSelectionListQuestion model = null;

            if (dbQuestion.QuestionType == QuestionsTypeEnum.RadioQuestion || dbQuestion.QuestionType == QuestionsTypeEnum.SingleSelectionImageList)
            {
                model = new RadioButtonQuestionResModel();
            }
            if (dbQuestion.QuestionType == QuestionsTypeEnum.CheckboxQuestion || dbQuestion.QuestionType == QuestionsTypeEnum.MultiSelectionImageList)
            {
                model = new MultiCheckBoxQuestionResModel();
            }
            if (dbQuestion.QuestionType == QuestionsTypeEnum.CategorySlider)
            {
                model = new CategorySliderQuestionResModel();
            }
            // model stays null for non-selection types, so answers are copied only for the
            // selection families.
            if (model != null)
            {
                model.Image = dbQuestion.Image;
                foreach (var dbAnswer in dbAnswers)
                {
                    var answerModel = new AnswerResModel();
                    answerModel.ID = dbAnswer.ID;
                    answerModel.Text = dbAnswer.Text;
                    answerModel.Identifier = dbAnswer.Identifier;
                    answerModel.HasPopup = dbAnswer.HasPopup;
                    answerModel.ImageNormal = dbAnswer.ImageNormal;
                    answerModel.ImageSelected = dbAnswer.ImageSelected;
                    model.Answers.Add(answerModel);
                }

                // The other option is set only when the row allows it and the chosen model type
                // implements WithOtherSelection.
                if (dbQuestion.HasOtherOption && model is WithOtherSelection)
                {
                    (model as WithOtherSelection).HasOtherOption = true;
                    (model as WithOtherSelection).MaxResponseLength = dbQuestion.MaxResponseLength;
                }
                result = model;
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.GridQuestion)
            {
                result = new PointSelectionQuestionResModel()
                {
                    XLabel = dbQuestion.XLabel,
                    YLabel = dbQuestion.YLabel
                };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.EqualizerSlider)
            {
                result = new EqualizerSliderQuestionResModel()
                {
                    Image1 = dbQuestion.Image1,
                    Image2 = dbQuestion.Image2,
                    Min = dbQuestion.Min,
                    Max = dbQuestion.Max
                };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.Slider)
            {
                result = new SliderQuestionResModel()
                {
                    Image = dbQuestion.Image,
                    Min = dbQuestion.Min,
                    Max = dbQuestion.Max
                };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.Time)
            {
                result = new TimeQuestionResModel() { Image = dbQuestion.Image };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.DurationHM)
            {
                result = new DurationHMQuestionResModel() { Image = dbQuestion.Image };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.DurationH)
            {
                result = new DurationHQuestionResModel() { Image = dbQuestion.Image };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.DurationM)
            {
                result = new DurationMQuestionResModel() { Image = dbQuestion.Image };
            }

            if (dbQuestion.QuestionType == QuestionsTypeEnum.Text)
            {
                result = new TextQuestionResModel()
                {
                    Image = dbQuestion.Image,
                    MaxLength = dbQuestion.MaxLength
                };
            }            

            if (dbQuestion.QuestionType == QuestionsTypeEnum.Video)
            {              
                result = new VideoQuestionResModel()
                {
                    VideoUrl = dbQuestion.VideoUrl
                };
            }

            if(dbQuestion.QuestionType == QuestionsTypeEnum.SelfieRecorder)
            {
                result = new SelfieRecorderQuestionResModel()
                {
                    HasCameraBlurEffect = dbQuestion.HasCameraBlurEffect,
                    HasCameraSilhouetteEffect = dbQuestion.HasCameraSilhouetteEffect
                };
            }

            if(dbQuestion.QuestionType == QuestionsTypeEnum.NumberInput)
            {
                result = new NumberInputQuestionResModel()
                {
                    Min = dbQuestion.Min,
                    Max = dbQuestion.Max,
                    UnitLabel = dbQuestion.UnitLabel
                };
            }

            // result is still null if QuestionType matched none of the branches above, so the row
            // must hold one of these handled types.
            result.ID = dbQuestion.ID;
            result.QuestionText = dbQuestion.QuestionText;
            result.QuestionType = dbQuestion.QuestionType;
            result.NextQuestionExpression = dbQuestion.NextQuestionExpression;
            result.Identifier = dbQuestion.Identifier;
            result.IsFirst = dbQuestion.IsFirst;
            result.Index = dbQuestion.Index;
            result.IsRequired = dbQuestion.IsRequired;
            result.CanRecordAudio = dbQuestion.CanRecordAudio;
            result.VoiceRecordMaxTime = dbQuestion.VoiceRecordMaxTime;
            result.IsUserFaceRecorded = dbQuestion.IsUserFaceRecorded;

            return result;
        }

        /// <summary>
        /// Replaces one stored question and its answers, keeping the stored row's survey link and
        /// position. Returns false when no stored question has newQuestion.ID. Otherwise returns
        /// true only when every answer and the question were written.
        /// </summary>
        public async Task<bool> UpdateQuestion(DbQuestionModel newQuestion)
        {
            var dbQuestion = await Db.Connection.Table<DbQuestionModel>()
                                                .Where(q => q.ID == newQuestion.ID)
                                                .FirstOrDefaultAsync();
            if (dbQuestion != null)
            {
                // SurveyID and Index are read before the row is deleted, then copied onto the
                // incoming question so it keeps its place in the survey.
                var surId = dbQuestion.SurveyID;
                var qIndex = dbQuestion.Index;

                // Only this question and its answers are deleted; the survey's other questions stay.
                await Db.Connection.ExecuteAsync("DELETE FROM Answers WHERE ID IN(SELECT ID FROM Answers WHERE QuestionID=?) ", newQuestion.ID);
                await Db.Connection.ExecuteAsync("DELETE FROM Questions WHERE ID =?", newQuestion.ID);

                newQuestion.SurveyID = surId;
                newQuestion.Index = qIndex;

                foreach (var ans in newQuestion.Answers)
                {
                    ans.QuestionID = newQuestion.ID;
                    ans.SurveyID = surId;
                }

                // Answers are written one at a time and their results summed, so one failed write
                // leaves the count short of Answers.Count.
                var ansInsertCount = 0;
                foreach (var answer in newQuestion.Answers)
                {
                    var result = await Db.Connection.InsertOrReplaceAsync(answer);
                    ansInsertCount += result;
                }

                var questionInsertCount = await Db.Connection.InsertOrReplaceAsync(newQuestion);
                return (ansInsertCount == newQuestion.Answers.Count && questionInsertCount == 1);
            }
            return false;
        }

        /// <summary>
        /// Image takes precedence. Image1 and Image2 are used only when Image is empty, and both
        /// are cached at the medium size. Image2 is passed on without its own emptiness check.
        /// </summary>
        private void SaveQuestionImages(DbQuestionModel question)
        {
            if (!string.IsNullOrEmpty(question.Image))
            {
                SaveImageToDisk(question.Image, Constants.QuestionMainImageSize);
            }
            else if (!string.IsNullOrEmpty(question.Image1))
            {
                SaveImageToDisk(question.Image1, Constants.QuestionMainImageMediumSize);
                SaveImageToDisk(question.Image2, Constants.QuestionMainImageMediumSize);
            }
        }

        /// <summary>
        /// When ImageNormal is set, both answer icons are cached at the icon size. ImageSelected is
        /// not checked on its own.
        /// </summary>
        private void SaveAnswerImages(DbAnswerModel answer)
        {
            if (!string.IsNullOrEmpty(answer.ImageNormal))
            {
                SaveImageToDisk(answer.ImageNormal, Constants.ImageListIconSize);
                SaveImageToDisk(answer.ImageSelected, Constants.ImageListIconSize);
            }
        }

        /// <summary>
        /// Downloads and caches an image through the registered image service. Any exception is
        /// discarded, so a failed image never reaches the survey write that started it.
        /// </summary>
        private async Task SaveImageToDisk(string url,int downsampleSize)
        {
            try
            {
                await ServiceLocator.Current.GetInstance<IFFImageService>().DownloadAndCacheImage(url, downsampleSize);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads the video synchronously to a new local file named after the URL, and records
        /// the local path in Preferences with the video URL as the key. Any failure is caught and
        /// only written to the console, so the question is still stored.
        /// </summary>
        private void SaveVideoQuestion(DbQuestionModel question)
        {
            if (question?.VideoUrl != null)
            {
                try
                {

                    var _fileService = ServiceLocator.Current.GetInstance<IFileService>();
                    using var client = new WebClient();
                    var localPath = _fileService.CreatePathForNewFile(question.VideoUrl.GetFileNameFromUrl());
                    client.DownloadFile(new Uri(question.VideoUrl), localPath);
                    // Because the URL itself is the key, downloading the same URL again overwrites
                    // the stored path.
                    Preferences.Set(question.VideoUrl, localPath);

                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error Downloading Video File");
                }
            }
        }
    }



}
