using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonServiceLocator;
using Newtonsoft.Json;
using Plugin.Settings;
using Rg.Plugins.Popup.Extensions;
using welmeVo.Models;
using welmeVo.Models.Enums;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Pages.Views.Popups;
using welmeVo.Resources;
using welmeVo.Utils;
using welmeVo.Utils.LocalDatabase;
using welmeVo.Utils.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace welmeVo.ViewModel
{
    /// <summary>
    /// Surveys, questionnaires and progress of the user, and the survey session that
    /// SurveySessionPage shows: one question at a time, follow-up questions in a popup, the result
    /// saved at the end.
    /// </summary>
    public class SurveyViewModel : BaseViewModel
    {
        /// <summary>
        /// The UTC times of a result are written like the dates the web service sends.
        /// </summary>
        static string UtcString(DateTime time) => time.ToUniversalTime().ToString("MM/dd/yyyy H:mm:ss", CultureInfo.InvariantCulture);

        BaseQuestionRes _currentQuestion;
        double _surveyProgress;
        int _pointsProgress, _surveyOverallProgress, _achivementsCount;
        string _puzzleImage, _wellDoneImage;

        // Session state: the answers given so far, and the questions passed with the answer count
        // before each, so going back drops that question's answers.
        readonly List<QuestionReq> answers = new List<QuestionReq>();
        readonly Stack<Tuple<BaseQuestionRes, int>> passedQuestions = new Stack<Tuple<BaseQuestionRes, int>>();
        DateTime startTimeUtc;
        int surveyTypeId;
        int questionsCount;
        bool isMoving;
        BaseQuestionRes recordingQuestion;

        public LocalDataManager LocalDataManager { get; } = new LocalDataManager();

        /// <summary>
        /// EMA surveys; the practice survey, once stored, is left out of the lists.
        /// </summary>
        public List<SurveyDetailResModel> Surveys => ListedSurveys(SurveyTypeEnum.Survey);

        public List<SurveyDetailResModel> Questionaries => ListedSurveys(SurveyTypeEnum.Questionnairy);

        List<SurveyDetailResModel> ListedSurveys(SurveyTypeEnum type)
        {
            var practiceId = CrossSettings.Current.GetValueOrDefault("hasSavedFirstSurvey", false) ? CrossSettings.Current.GetValueOrDefault("firstSurveyId", 0) : 0;
            return LocalDataManager.Surveys.Where(s => s.Type == type && s.ID != practiceId).ToList();
        }

        public SurveyDetailResModel SelectedSurvey { get; set; }

        public bool NeedSaveResult { get; set; }

        public NotificationModel LastNotificationSelected { get; set; }

        public bool IsPractice { get; set; }

        public BaseQuestionRes CurrentQuestion
        {
            get => _currentQuestion;
            set
            {
                if (Equals(_currentQuestion, value))
                    return;
                _currentQuestion = value;
                RaisePropertyChanged(nameof(CurrentQuestion));
            }
        }

        /// <summary>
        /// Share of the survey's questions passed, from 0 to 1.
        /// </summary>
        public double SurveyProgress
        {
            get => _surveyProgress;
            set
            {
                if (_surveyProgress == value)
                    return;
                _surveyProgress = value;
                RaisePropertyChanged(nameof(SurveyProgress));
            }
        }

        /// <summary>
        /// Set by the session page: shows one follow-up question and completes with its answer, or
        /// null when the popup was closed without one.
        /// </summary>
        public Func<BaseQuestionRes, Task<QuestionReq>> AskFollowUp { get; set; }

        /// <summary>
        /// Raised when the session has ended and its page should close.
        /// </summary>
        public event EventHandler SurveyFinished;

        #region Progress

        public int PointsProgress { get => _pointsProgress; private set { _pointsProgress = value; RaisePropertyChanged(nameof(PointsProgress)); } }

        /// <summary>
        /// Points as a percentage of the study's overall points, at most 100.
        /// </summary>
        public int SurveyOverallProgress { get => _surveyOverallProgress; private set { _surveyOverallProgress = value; RaisePropertyChanged(nameof(SurveyOverallProgress)); } }

        /// <summary>
        /// Puzzle pieces earned, one per RequiredPointsForPuzzlePiece points, at most 10.
        /// </summary>
        public int AchivementsCount { get => _achivementsCount; private set { _achivementsCount = value; RaisePropertyChanged(nameof(AchivementsCount)); } }

        public string PuzzleImage { get => _puzzleImage; private set { _puzzleImage = value; RaisePropertyChanged(nameof(PuzzleImage)); } }

        public string WellDoneImage { get => _wellDoneImage; private set { _wellDoneImage = value; RaisePropertyChanged(nameof(WellDoneImage)); } }

        /// <summary>
        /// Counts the points of the surveys in the latest progress: SurveyPoints for each survey,
        /// QuestionnairePoints for each questionnaire.
        /// </summary>
        public void LoadProgressValues()
        {
            var settings = LocalDataManager.StudySettings;
            var progress = LocalDataManager.UserProgresses.GetLastProgressFor();
            var ids = progress == null ? new List<int>() : JsonConvert.DeserializeObject<List<int>>(progress.SurveysIDsString);
            var questionnaires = LocalDataManager.Surveys.Where(s => s.Type == SurveyTypeEnum.Questionnairy).Select(s => s.ID).ToList();

            var points = ids.Sum(id => questionnaires.Contains(id) ? settings.QuestionnairePoints : settings.SurveyPoints);
            PointsProgress = points;
            SurveyOverallProgress = settings.OverallPoints > 0 ? Math.Min(100, points * 100 / settings.OverallPoints) : 0;
            AchivementsCount = settings.RequiredPointsForPuzzlePiece > 0 ? Math.Min(10, points / settings.RequiredPointsForPuzzlePiece) : 0;
            PuzzleImage = $"puzzle{AchivementsCount}.png";
            WellDoneImage = VMLocator.LoginVM.CurrentUser?.SelectedLanguage == LangEnum.Es ? "wellDonees.png" : "wellDone.png";
        }

        #endregion

        /// <summary>
        /// The stored reminder with this identifier while it can still be answered: not handled
        /// yet and not expired; otherwise null.
        /// </summary>
        public NotificationModel GetNotificationToHandle(string identifier)
        {
            var notification = LocalDataManager.Notifications.FirstOrDefault(n => n.Identifier == identifier);
            if (notification == null || notification.IsHandled || notification.IsExpired)
                return null;
            return notification;
        }

        #region Survey session

        /// <summary>
        /// Opens the selected survey at its first question. The practice survey is fetched from
        /// the server and stored first when the phone does not hold it yet (the first run, before
        /// any sync). False when the survey has no question on the phone.
        /// </summary>
        public async Task<bool> StartSurvey()
        {
            answers.Clear();
            passedQuestions.Clear();
            recordingQuestion = null;
            SurveyProgress = 0;
            startTimeUtc = DateTime.UtcNow;

            var surveyId = SelectedSurvey.ID;
            var dbSurvey = await LocalDataManager.LocalDb.GetTableQueryObj<DbSurveyModel>().Where(s => s.ID == surveyId).FirstOrDefaultAsync();
            if (dbSurvey == null && IsPractice)
            {
                var res = await GetList<ListResponse<DbSurveyModel>>("Surveys/AllSurveys?excludeId=0", true);
                dbSurvey = res.Success ? res.ListResult.FirstOrDefault(s => s.ID == surveyId) : null;
                if (dbSurvey != null && await LocalDataManager.InsertFirstSurvey(dbSurvey))
                {
                    CrossSettings.Current.AddOrUpdateValue("firstSurveyId", surveyId);
                    CrossSettings.Current.AddOrUpdateValue("hasSavedFirstSurvey", true);
                }
            }

            surveyTypeId = (int)(dbSurvey?.Type ?? SelectedSurvey.Type);
            if (string.IsNullOrEmpty(SelectedSurvey.Name))
                SelectedSurvey.Name = dbSurvey?.Name;

            questionsCount = await LocalDataManager.SurveyRep.GetQuestionsCount(surveyId);
            var first = await LocalDataManager.SurveyRep.GetFirstQuestion(surveyId);
            if (first == null)
                return false;

            await ShowQuestion(first);
            return true;
        }

        async Task ShowQuestion(BaseQuestionRes question)
        {
            CurrentQuestion = question;
            SurveyProgress = questionsCount > 0 ? Math.Min(1.0, (double)passedQuestions.Count / questionsCount) : 0;
            await StartFaceRecording(question);
        }

        /// <summary>
        /// Forward: checks the answer (must-answer and skip popups), asks the follow-up questions
        /// of the chosen answers, then shows the next question or ends the survey.
        /// </summary>
        public Task NextQuestion(object arg) => Device.InvokeOnMainThreadAsync(MoveNext);

        async Task MoveNext()
        {
            var question = CurrentQuestion;
            if (question == null || isMoving)
                return;
            isMoving = true;
            try
            {
                var req = await AcceptAnswer(question);
                if (req == null)
                    return;

                var given = new List<QuestionReq> { req };
                var followUpIds = FollowUpIdentifiers(question);
                if (followUpIds.Any() && AskFollowUp != null)
                {
                    foreach (var followUp in await LocalDataManager.SurveyRep.GetNextQuestions(SelectedSurvey.ID, followUpIds))
                    {
                        var followReq = await AskFollowUp(followUp);
                        if (followReq == null)
                        {
                            // The popup was closed: the question stays, and forward asks again.
                            await StartFaceRecording(question);
                            return;
                        }
                        given.Add(followReq);
                    }
                }

                passedQuestions.Push(Tuple.Create(question, answers.Count));
                answers.AddRange(given);

                var next = await EndsSurvey(question) ? null : await FindNextQuestion(question);
                if (next == null || next.ID == question.ID)
                    await FinishSurvey();
                else
                    await ShowQuestion(next);
            }
            finally
            {
                isMoving = false;
            }
        }

        /// <summary>
        /// Back: the previous question again, without the answers given since; ignored while
        /// forward is busy. False at the first question.
        /// </summary>
        public async Task<bool> PreviousQuestion()
        {
            if (isMoving)
                return true;
            if (passedQuestions.Count == 0)
                return false;
            StopFaceRecording();
            var passed = passedQuestions.Pop();
            answers.RemoveRange(passed.Item2, answers.Count - passed.Item2);
            await ShowQuestion(passed.Item1);
            return true;
        }

        /// <summary>
        /// The answer of a question as it goes to the server, or null when it must stay: a
        /// required question without an answer (must-answer popup), or an optional one whose skip
        /// was not confirmed.
        /// </summary>
        public async Task<QuestionReq> AcceptAnswer(BaseQuestionRes question)
        {
            var skipped = false;
            if (!IsAnswered(question))
            {
                if (question.IsRequired)
                {
                    await Page.Navigation.PushPopupAsync(new ErrorPopup());
                    return null;
                }
                var skipPopup = new SkipQuestionPopup();
                await Page.Navigation.PushPopupAsync(skipPopup);
                if (!await skipPopup.PopupClosedTask)
                    return null;
                skipped = true;
            }

            var answer = skipped ? Tuple.Create<string, string>(null, null) : AnswerOf(question);
            if (recordingQuestion == question)
                StopFaceRecording();
            return new QuestionReq
            {
                ID = question.ID,
                SelectedAnswerText = answer.Item1,
                SelectedAnswerValue = answer.Item2,
                ResponseTimeUtcString = UtcString(DateTime.UtcNow),
                IsSkipped = skipped,
                AudioFile = question.AudioFile,
                VideoFile = question.VideoFile
            };
        }

        static bool IsAnswered(BaseQuestionRes question)
        {
            switch (question)
            {
                case BaseSelectionListQuestion selection:
                    return selection.Answers.Any(a => a.IsSelected);
                case TextQuestionResModel text:
                    return !string.IsNullOrWhiteSpace(text.Text);
                case PointSelectionQuestionResModel point:
                    return point.Point != null && point.Point.X > 0 && point.Point.Y > 0;
                case SelfieRecorderQuestionResModel selfie:
                    return !string.IsNullOrEmpty(selfie.VideoFile);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Text and value of an answer: the chosen answers' texts (the typed text for "Other") and
        /// ids, or the value the question holds.
        /// </summary>
        static Tuple<string, string> AnswerOf(BaseQuestionRes question)
        {
            switch (question)
            {
                case BaseSelectionListQuestion selection:
                    var chosen = selection.Answers.Where(a => a.IsSelected).ToList();
                    var other = (selection as WithOtherSelection)?.UserSpecifiedResponse;
                    var category = (selection as CategorySliderQuestionResModel)?.SelectedValueText;
                    return Tuple.Create(
                        category ?? string.Join(";", chosen.Select(a => a.Text == AppResources.Other && !string.IsNullOrEmpty(other) ? other : a.Text)),
                        string.Join(";", chosen.Select(a => a.ID)));
                case SliderQuestionResModel slider:
                    return Same(slider.Value.ToString(CultureInfo.InvariantCulture));
                case EqualizerSliderQuestionResModel equalizer:
                    return Same(equalizer.Value.ToString(CultureInfo.InvariantCulture));
                case TimeQuestionResModel time:
                    return Same(time.Time.ToString(@"hh\:mm"));
                case DurationHMQuestionResModel duration:
                    return Same(duration.Time.ToString(@"hh\:mm"));
                case DurationHQuestionResModel hours:
                    return Same(hours.Hours.ToString());
                case DurationMQuestionResModel minutes:
                    return Same(minutes.Minutes.ToString());
                case TextQuestionResModel text:
                    return Same(text.Text);
                case PointSelectionQuestionResModel point:
                    return Same($"{point.Point.X},{point.Point.Y}");
                case NumberInputQuestionResModel number:
                    return Same(number.Value.ToString());
                default:
                    return Tuple.Create<string, string>(null, null);
            }
        }

        static Tuple<string, string> Same(string value) => Tuple.Create(value, value);

        /// <summary>
        /// NextQuestionExpression holds rules separated by ';': "answerIdentifier:target" applies
        /// when that answer is chosen, "*:target" (or a bare target) for any other answer. The
        /// target is the next question's identifier or, for an answer with HasPopup, a comma list
        /// of the follow-up questions' identifiers.
        /// </summary>
        static List<Tuple<int?, List<int>>> Rules(BaseQuestionRes question)
        {
            var rules = new List<Tuple<int?, List<int>>>();
            foreach (var part in (question.NextQuestionExpression ?? "").Split(';'))
            {
                var match = Regex.Match(part, @"^\s*(?:(-?\d+|\*)\s*(?:=>|:|=)\s*)?(-?\d+(?:\s*,\s*-?\d+)*)\s*$");
                if (!match.Success)
                    continue;
                int? answer = match.Groups[1].Success && match.Groups[1].Value != "*" ? int.Parse(match.Groups[1].Value) : (int?)null;
                rules.Add(Tuple.Create(answer, match.Groups[2].Value.Split(',').Select(s => int.Parse(s.Trim())).ToList()));
            }
            return rules;
        }

        static List<AnswerResModel> ChosenAnswers(BaseQuestionRes question)
            => (question as BaseSelectionListQuestion)?.Answers.Where(a => a.IsSelected).ToList() ?? new List<AnswerResModel>();

        static List<int> FollowUpIdentifiers(BaseQuestionRes question)
        {
            var popupAnswers = ChosenAnswers(question).Where(a => a.HasPopup).Select(a => a.Identifier).ToList();
            return Rules(question).Where(r => r.Item1.HasValue && popupAnswers.Contains(r.Item1.Value)).SelectMany(r => r.Item2).Distinct().ToList();
        }

        /// <summary>
        /// The survey ends after its last question or at a chosen answer that finishes it.
        /// </summary>
        async Task<bool> EndsSurvey(BaseQuestionRes question)
        {
            var questionId = question.ID;
            var chosenIds = ChosenAnswers(question).Select(a => a.ID).ToList();
            var dbQuestion = await LocalDataManager.LocalDb.GetTableQueryObj<DbQuestionModel>().Where(q => q.ID == questionId).FirstOrDefaultAsync();
            var finishing = await LocalDataManager.LocalDb.GetTableQueryObj<DbAnswerModel>().Where(a => chosenIds.Contains(a.ID) && a.IsFinished).CountAsync();
            return dbQuestion?.IsLast == true || finishing > 0;
        }

        /// <summary>
        /// The question the rule of the chosen answer names (a popup answer's rule names its
        /// follow-ups instead), else the one of the "*" rule; without a rule, the next question in
        /// list order. Null ends the survey.
        /// </summary>
        async Task<BaseQuestionRes> FindNextQuestion(BaseQuestionRes question)
        {
            var surveyId = SelectedSurvey.ID;
            var chosen = ChosenAnswers(question).Where(a => !a.HasPopup).Select(a => a.Identifier).ToList();
            var rules = Rules(question);
            var rule = rules.FirstOrDefault(r => r.Item1.HasValue && chosen.Contains(r.Item1.Value))
                       ?? rules.FirstOrDefault(r => !r.Item1.HasValue);
            if (rule != null)
                return await LocalDataManager.SurveyRep.GetNextQuestion(surveyId, rule.Item2.First());

            var nextIndex = question.Index + 1;
            var dbNext = await LocalDataManager.LocalDb.GetTableQueryObj<DbQuestionModel>().Where(q => q.SurveyID == surveyId && q.Index == nextIndex).FirstOrDefaultAsync();
            return dbNext == null ? null : await LocalDataManager.SurveyRep.GetQuestionByID(dbNext.ID);
        }

        /// <summary>
        /// The camera records while a question that records the user's face is shown; the video
        /// goes with its answer.
        /// </summary>
        async Task StartFaceRecording(BaseQuestionRes question)
        {
            if (!question.IsUserFaceRecorded || question is SelfieRecorderQuestionResModel || recordingQuestion != null)
                return;
            recordingQuestion = question;
            await ServiceLocator.Current.GetInstance<ICameraService>().StartRecording();
        }

        void StopFaceRecording()
        {
            if (recordingQuestion == null)
                return;
            var question = recordingQuestion;
            recordingQuestion = null;
            question.VideoFile = ServiceLocator.Current.GetInstance<ICameraService>().StopRecording();
        }

        /// <summary>
        /// Saves the result unless the answers are not to be kept (NeedSaveResult false, or the
        /// practice survey): the user survey in the local database, then the progress, and the
        /// reminder it answers is marked handled and its stored id cleared.
        /// </summary>
        async Task FinishSurvey()
        {
            StopFaceRecording();
            SurveyProgress = 1;
            if (NeedSaveResult && !IsPractice)
            {
                var notification = LastNotificationSelected;
                var result = new UserSurveyResultModel
                {
                    SurveyID = SelectedSurvey.ID,
                    SurveyTypeID = surveyTypeId,
                    UserID = VMLocator.LoginVM.CurrentUser.ID,
                    StartTimeUtcString = UtcString(startTimeUtc),
                    IsInitiatedByNotification = SelectedSurvey.IsInitiatedByNotification,
                    NotificationReceivedUtcTimeString = notification != null ? UtcString(SelectedSurvey.NotificationReceivedTime) : null,
                    NotificationName = notification?.Name,
                    CanSaveSurveyProgress = true,
                    // The shutdowns and boots recorded since the last saved survey go with this one.
                    BootDetails = JsonConvert.DeserializeObject<List<DeviceBootModel>>(CrossSettings.Current.GetValueOrDefault("BootDetails", "")) ?? new List<DeviceBootModel>(),
                    Questions = answers.ToList()
                };
                await LocalDataManager.USurRep.AddUsSur(result);
                CrossSettings.Current.AddOrUpdateValue("BootDetails", "");
                LocalDataManager.SaveProgress(result);

                if (notification != null)
                {
                    foreach (var stored in LocalDataManager.Notifications.Where(n => n.Identifier == notification.Identifier))
                        stored.IsHandled = true;
                    notification.IsHandled = true;
                    Preferences.Set("Notifications", JsonConvert.SerializeObject(LocalDataManager.Notifications));
                    if (CrossSettings.Current.GetValueOrDefault(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty) == notification.Identifier)
                        CrossSettings.Current.AddOrUpdateValue(Constants.Notification_ID_FROM_NOTOIFICATION, string.Empty);
                }

                await LocalDataManager.LoadLocalSurveys();
                LoadProgressValues();
                RaisePropertyChanged(nameof(Surveys));
                RaisePropertyChanged(nameof(Questionaries));
                _ = LocalDataManager.SyncWithServer();
            }
            EndSurvey();
            SurveyFinished?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Leaves the session: the current question goes, and the practice and reminder state of
        /// this session is dropped.
        /// </summary>
        public void EndSurvey()
        {
            StopFaceRecording();
            CurrentQuestion = null;
            IsPractice = false;
            LastNotificationSelected = null;
        }

        #endregion
    }
}
