using System;
using System.IO;
using System.Linq;
using AndroidHost;
using Newtonsoft.Json.Linq;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace welmeVo.Tests
{
    /// <summary>Jobs of issue 8: the surveys list, questionnaires, a survey session with every question type,
    /// the voice answer, and the upload of the saved answers and their files.</summary>
    public class SurveyTests : AppTest
    {
        public SurveyTests(ServerFixture server) : base(server) { }

        /// <summary>alice signs in (lab 1, first pack), agrees, leaves the tutorial and the practice survey: the main page.</summary>
        void SignIn()
        {
            SignInToTerms("Lab 1 - Sleep and mood", "alice");
            See("[allow]");                                  // asked a second after the sign-in
            Phone.Answer("allow");
            while (Shown("image", "uncheckedState.png") is Phone.Item box) Phone.Tap(box.N.ToString());
            Phone.Tap("Agree");
            Phone.Tap(Shown("image", "cross.svg").N.ToString());
            for (int i = 0; i < 5; i++) Phone.Swipe("left");
            Phone.Tap("screen06.png");
            See("practice question");
            Phone.Tap("backImg.png");
            while (!Phone.Shows("MainPage") || Phone.Shows("Deny") || Phone.Shows("another app"))
                if (Phone.Shows("another app")) Phone.Back(); else if (Phone.Shows("Deny")) Phone.Tap("Deny"); else Phone.Settle();
            See("Questionnaires");
        }

        SurveyViewModel Vm => VMLocator.SurveyViewModel;

        /// <summary>Taps the first item whose element is of that type (e.g. a button without text).</summary>
        void TapA<T>() => Phone.Tap(Items<T>().First().N.ToString());
        System.Collections.Generic.List<Phone.Item> Items<T>() { Phone.Screen(); return Phone.Items.Where(i => i.Element is T).ToList(); }

        void TapLast<T>() => Phone.Tap(Items<T>().Last().N.ToString());
        /// <summary>Taps the button of the answer showing that text (the button comes before its picture and text).</summary>
        void Choose(string text)
        {
            Phone.Screen();
            int at = Phone.Items.FindIndex(i => i.Label == text);
            Phone.Tap(Phone.Items.Take(at).Last(i => i.Element is Button).N.ToString());
        }

        static T Find<T>(Element e) where T : Element => e as T
            ?? ((IElementController)e).LogicalChildren.Select(Find<T>).FirstOrDefault(x => x != null);

        void Snap(int n, int index) => Phone.Pick(Items<Controls.SnapListView>()[n].N.ToString(), index.ToString());

        /// <summary>Forward to the next question, which shows that text.</summary>
        void Next(string text) { Forward(); See(text); }

        /// <summary>The row of what the server stand-in received of that kind that matches, once it is there (the app runs meanwhile).</summary>
        JToken Received(string kind, Func<JToken, bool> match)
        {
            var path = Path.Combine(Server.DataDir, kind + ".json");
            for (var end = DateTime.UtcNow.AddSeconds(40); DateTime.UtcNow < end; Android.Host.RunFor(TimeSpan.FromMilliseconds(200)))
                try { var row = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)).FirstOrDefault(match) : null; if (row != null) return row; }
                catch (Newtonsoft.Json.JsonException) { }
            throw new Exception($"The server never received the {kind}:\n{Phone.ScreenText}");
        }

        /// <summary>Whether the file leaves the phone (the app runs meanwhile).</summary>
        bool Gone(string path)
        {
            for (var end = DateTime.UtcNow.AddSeconds(10); File.Exists(path) && DateTime.UtcNow < end;) Android.Host.RunFor(TimeSpan.FromMilliseconds(200));
            return !File.Exists(path);
        }

        void Forward() => Phone.Tap("forwardImg.png");

        [Fact]
        public void Daily_check_in_from_its_reminder_walks_every_question_type_and_reaches_the_server()
        {
            SignIn();
            // The check-in reminder has fired (its time has come on the phone's clock).
            var note = Vm.LocalDataManager.Notifications.First(n => n.SurveyID == 2);
            note.FireTimeUtc = DateTime.UtcNow.AddMinutes(-1);
            Phone.Tap("Surveys");
            See("surStar.png");
            Phone.Tap("Daily check-in");
            See("How are you feeling right now?");

            // 1 radio: required, so forward alone asks for an answer; a voice answer goes with it.
            Forward();
            See("You must answer this question.");
            Phone.Tap("Close");
            Choose("Not so good");
            Phone.Tap("\uf130");
            if (Phone.Waiting) Phone.Answer("allow");      // the microphone, unless granted already
            See("Time Left: 00:1");
            Phone.Tap("Save");
            See("\uf2ed");
            var audio = Vm.CurrentQuestion.AudioFile;
            Assert.True(File.Exists(audio));
            // Its follow-ups come in the popup, then the '*' rule leads to question 2.
            Forward();
            See("Follow-up: what is bothering you?");
            Phone.Type(Items<Entry>().Last().N.ToString(), "Too much work");
            TapLast<Controls.TransparentButton>();
            See("Follow-up: how strong is that feeling?");
            Phone.Slide(Items<Controls.XfSlider>().Last().N.ToString(), 6);
            TapLast<Controls.TransparentButton>();
            See("What have you done today?");
            // The progress bar follows: one question of the survey's 16 passed.
            var bar = Find<Controls.SurveyProgressView>(Phone.Page);
            Assert.Equal(1.0 / 16, bar.Progress, 3);
            Assert.True(bar.FindByName<Grid>("root").ColumnDefinitions[0].Width.Value > 0);

            // 2 check boxes with "Other" text.
            Choose("Work"); Choose("Other");
            Phone.Type(Items<Entry>().Last().N.ToString(), "Gardening");
            See("9/100");
            Next("Tap the cell");
            Phone.Pick(Items<Controls.CrosshairGridContainer>()[0].N.ToString(), "3,2");   // 3 grid: the cell (3, 2)
            Next("How stressed");
            Phone.Slide(Items<Controls.XfSlider>().Last().N.ToString(), 7);     // 4 equalizer
            Next("How well did you sleep");
            Phone.Slide(Items<Controls.XfSlider>().Last().N.ToString(), 5);     // 5 slider
            Next("When did you wake up");
            Phone.Type(Items<TimePicker>().Last().N.ToString(), "07:30");       // 6 time
            Next("How long did you sleep");
            Snap(0, 7); Snap(1, 45);                                            // 7 hours and minutes
            Next("How many hours did you spend outside");
            Snap(0, 2);                                                         // 8 hours
            Next("How many minutes did you exercise");
            Snap(0, 30);                                                        // 9 minutes
            // 10 optional text: forward asks whether to skip; "No" stays to type, with the counter.
            Next("Anything else");
            Forward();
            See("skip");
            Phone.Tap("No");
            Phone.Type(Items<Entry>().Last().N.ToString(), "Nice day");
            See("8/200");
            Next("How much did you enjoy your day");
            Phone.Slide(Items<Controls.XfSlider>().Last().N.ToString(), 3);     // 11 category: "Quite a bit"
            See("Quite a bit");
            Next("Which picture matches");
            Choose("Cloudy day");                                               // 12 single image
            Next("Which of these did you see");
            Choose("Trees"); Choose("Sea"); Choose("Other");                    // 13 multi image, with "Other" text
            Phone.Type(Items<Entry>().Last().N.ToString(), "Birds");
            See("5/50");
            Next("cups of coffee");
            Phone.Tap("backImg.png");                                           // back: the choices stay
            See("Which of these did you see");
            Next("cups of coffee");
            Phone.Type(Items<Entry>().Last().N.ToString(), "3");                // 14 number, the last question
            Forward();
            See("Video diary");
            // The reminder is handled: the check-in's row has no star (the video diary's own reminder may have fired meanwhile).
            var checkIn = Phone.Items.First(i => i.Label == "Daily check-in");
            Assert.DoesNotContain(Phone.Items, i => i.Row == checkIn.Row && i.Text.Contains("surStar.png"));

            // Upload: the sync after the survey posts it; the server holds every answer.
            var survey = Received("UserSurveys", r => r.ToString().Contains("Gardening"));
            var answers = survey["Questions"].ToDictionary(q => (int)q["ID"], q => (string)q["SelectedAnswerText"]);
            Assert.Equal(new[] { 201, 220, 221, 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 212, 213, 214 }, answers.Keys);
            Assert.Equal(new[] { "Not so good", "Too much work", "6", "Work;Gardening", "3,4", "7", "5", "07:30", "07:45", "2", "30", "Nice day", "Quite a bit", "Cloudy day", "Trees;Sea;Birds", "3" }, answers.Values);
            Assert.Equal(2, (int)survey["SurveyID"]);
            Assert.True((bool)survey["IsInitiatedByNotification"] == false && (string)survey["NotificationName"] == "Check-in");
            Received("UserProgress", p => ((string)p["SurveysIDsString"]).Contains("2"));
            // The voice answer follows (the uploader's pass when the app starts again) and leaves the phone.
            Phone.EndProcess();
            Start();
            var file = Received("Files", f => (int)f["UserSurveyID"] == (int)survey["Id"]);
            Assert.Equal(201, (int)file["QuestionID"]);
            Assert.True((long)file["Length"] > 44);
            Assert.True(Gone(audio));
        }
    
        [Fact]
        public void Updating_one_question_keeps_the_other_questions_and_answers_of_its_survey()
        {
            SignIn();
            T Done<T>(System.Threading.Tasks.Task<T> task) { Android.Host.RunUntil(() => task.IsCompleted, TimeSpan.FromSeconds(10)); return task.Result; }
            var db = Vm.LocalDataManager.LocalDb;
            int Answers() => Done(db.GetTableQueryObj<Utils.LocalDatabase.DbAnswerModel>().Where(a => a.SurveyID == 2).CountAsync());
            int questions = Done(Vm.LocalDataManager.SurveyRep.GetQuestionsCount(2)), answers = Answers();
            var question = Done(db.GetTableQueryObj<Utils.LocalDatabase.DbQuestionModel>().Where(q => q.ID == 212).FirstOrDefaultAsync());
            question.Answers = Done(db.GetTableQueryObj<Utils.LocalDatabase.DbAnswerModel>().Where(a => a.QuestionID == 212).ToListAsync());
            question.QuestionText = "Which picture matches your day best?";

            Assert.True(Done(Vm.LocalDataManager.SurveyRep.UpdateQuestion(question)));
            Assert.True(questions > 1);
            Assert.Equal(questions, Done(Vm.LocalDataManager.SurveyRep.GetQuestionsCount(2)));
            Assert.Equal(answers, Answers());
            Assert.Equal("Which picture matches your day best?", Done(Vm.LocalDataManager.SurveyRep.GetQuestionByID(212)).QuestionText);
        }

        /// <summary>Taps the list row that shows the text.</summary>
        void TapRow(string text) { Phone.Screen(); Phone.Items.First(i => i.Label.Contains(text) && i.Row != null).Row(); Phone.Settle(); }

        void AnswerWeekly(string rested)
        {
            See("how often did you feel rested");
            Choose(rested);
            Next("How satisfied are you with your week");
            Phone.Slide(Items<Controls.XfSlider>().Last().N.ToString(), 3);
            Next("How many days did you exercise");
            Phone.Type(Items<Entry>().Last().N.ToString(), "4");
            Forward();
            See("Weekly questionnaire 3");
        }

        [Fact]
        public void Questionnaires_open_once_unlocked_count_once_when_completed_and_unlock_with_the_servers_lock_dates()
        {
            SignIn();
            Phone.Tap("Questionnaires");
            See("Weekly questionnaire 3");
            TapRow("Weekly questionnaire 3");            // locked (a week ahead): the tap does nothing
            Assert.True(Phone.Shows("== Questionnaires"));
            Assert.Equal(Vm.Questionaries.Count(q => q.IsUnlocked), Items<Controls.TaggedButton>().Count);  // only unlocked stops of the path take taps
            // The study's lock-date change for questionnaire 2 comes due; the sync after the next saved answers brings it.
            new System.Net.Http.HttpClient().PostAsync(Server.Url + "/clock?minutes=3.2", null).Wait();

            TapRow("Weekly questionnaire 1");
            AnswerWeekly("Often");
            Received("UserSurveys", r => (int)r["SurveyID"] == 4 && r.ToString().Contains("Often"));
            for (var end = DateTime.UtcNow.AddSeconds(20); !Vm.Questionaries[1].IsUnlocked && DateTime.UtcNow < end;) Phone.Settle();
            Assert.True(Vm.Questionaries[0].IsCompleted && Vm.Questionaries[1].IsUnlocked && !Vm.Questionaries[2].IsUnlocked);
            Assert.True(Phone.Shows("completedQuest.png"));
            var progress = Vm.LocalDataManager.UserProgresses.GetLastProgressFor().SurveysIDsString;

            // The path view: the completed questionnaire reopens and is not saved again.
            Phone.Pick(Items<Controls.SegmentedControl>()[0].N.ToString(), "Path");
            TapA<Controls.TaggedButton>();
            AnswerWeekly("Never");
            Assert.Equal(progress, Vm.LocalDataManager.UserProgresses.GetLastProgressFor().SurveysIDsString);
        }
    
        [Fact]
        public void Video_diary_plays_the_clip_records_the_selfie_a_voice_take_and_the_face_while_answering_and_uploads_the_files()
        {
            SignIn();
            Vm.LocalDataManager.Notifications.First(n => n.SurveyID == 3).FireTimeUtc = DateTime.UtcNow.AddMinutes(-1);
            Phone.Tap("Surveys");
            See("surStar.png");
            Phone.Tap("Video diary");
            // The downloaded clip plays and, when it ends (a clip that fails to play never ends), the survey moves on by itself.
            See("Record a short selfie video", 60);
            Forward();
            See("You must answer this question.");
            Phone.Tap("Close");
            Phone.Tap("Record");
            See("Stop");
            Phone.Tap("Stop");
            var video = Vm.CurrentQuestion.VideoFile;
            Assert.True(File.Exists(video));
            Next("Did the clip make you feel calm?");
            var faceRecorded = Vm.CurrentQuestion;          // the front camera records while it is answered
            Choose("Yes");
            // Voice: a first take is played, stopped and deleted; the second is kept.
            Phone.Tap("\uf130");
            if (Phone.Waiting) Phone.Answer("allow");
            Phone.Tap("Save");
            Phone.Tap("\uf04b");
            Assert.True(Phone.Shows("\uf04d"));     // playing: stop is offered
            Phone.Tap("\uf04d");
            Phone.Tap("\uf2ed");
            Assert.Null(Vm.CurrentQuestion.AudioFile);
            Phone.Tap("\uf130");
            Phone.Tap("Save");
            var audio = Vm.CurrentQuestion.AudioFile;
            Forward();
            See("Daily check-in");
            var face = faceRecorded.VideoFile;
            Assert.NotNull(face);

            var survey = Received("UserSurveys", r => (int)r["SurveyID"] == 3 && (string)r["StartTimeUtcString"] != null);
            Assert.Equal("Yes", (string)survey["Questions"].Last()["SelectedAnswerText"]);
            Phone.EndProcess();
            Start();
            foreach (var (question, type) in new[] { (302, "Video"), (303, "Audio"), (303, "Video") })
                Received("Files", f => (int)f["UserSurveyID"] == (int)survey["Id"] && (int)f["QuestionID"] == question && (string)f["FileType"] == type);
            Assert.True(Gone(video) && Gone(audio) && Gone(face));
            // The voice answer of the face-recorded question stays marked sent once its video went too.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(DataDir, "AppSQLite.db3")))
                Assert.Equal(0, db.ExecuteScalar<int>("select count(*) from DbUSerSurveyQuestions where AudioFile is not null and not IsAudioFileSent"));
        }

        [Fact]
        public void A_clip_left_while_it_loads_does_not_move_the_next_question_on_when_it_ends()
        {
            SignIn();
            Vm.LocalDataManager.Notifications.First(n => n.SurveyID == 3).FireTimeUtc = DateTime.UtcNow.AddMinutes(-1);
            Phone.Tap("Surveys");
            See("surStar.png");
            var step = MediaManager.MediaManagerImplementation.StepDelay;
            MediaManager.MediaManagerImplementation.StepDelay = TimeSpan.FromSeconds(1);
            Phone.SettleLimit = TimeSpan.FromMilliseconds(200);
            try
            {
                Phone.Tap("Video diary");
                See("Watch this short clip");
                Next("Record a short selfie video");
                Android.Host.RunFor(TimeSpan.FromSeconds(8));      // the clip loads, plays and ends meanwhile
                Assert.False(Phone.Shows("You must answer this question."), Phone.ScreenText);
                Assert.Equal(302, Vm.CurrentQuestion.ID);
            }
            finally { MediaManager.MediaManagerImplementation.StepDelay = step; Phone.SettleLimit = TimeSpan.FromSeconds(20); }
        }
    
        [Fact]
        public void Answers_pick_the_next_question_back_drops_an_answer_a_confirmed_skip_is_sent_and_a_finishing_answer_ends()
        {
            SignIn();
            Vm.LocalDataManager.Notifications.First(n => n.SurveyID == 2).FireTimeUtc = DateTime.UtcNow.AddMinutes(-1);
            Phone.Tap("Surveys");
            Phone.Tap("Daily check-in");
            Choose("Great");
            Next("Tap the cell");                  // rule 1:3
            Phone.Tap("backImg.png");
            See("How are you feeling right now?");
            Choose("OK");
            Next("What have you done today?");     // rule *:2
            Choose("Met friends");
            Next("Tap the cell");                  // no rule: the next in order
            Phone.Tap("backImg.png");              // back: the choice stays
            See("What have you done today?");
            Next("Tap the cell");
            Phone.Pick(Items<Controls.CrosshairGridContainer>()[0].N.ToString(), "1,5");
            foreach (var q in new[] { "How stressed", "How well did you sleep", "When did you wake up", "How long did you sleep", "How many hours", "How many minutes", "Anything else" })
                Next(q);                           // the sliders, time and durations hold an answer from the start
            Forward();
            See("skip");
            Phone.Tap("Yes");
            See("How much did you enjoy your day");
            Phone.Slide(Items<Controls.XfSlider>().Last().N.ToString(), 0);
            Next("Which picture matches");
            Choose("Stormy day - stop here");
            Forward();
            See("Video diary");

            var survey = Received("UserSurveys", r => r.ToString().Contains("Met friends"));
            var answers = survey["Questions"].ToDictionary(q => (int)q["ID"]);
            Assert.Equal(new[] { 201, 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 212 }, answers.Keys);
            Assert.Equal("OK", (string)answers[201]["SelectedAnswerText"]);
            Assert.Equal("5,1", (string)answers[203]["SelectedAnswerText"]);
            Assert.Equal("1", (string)answers[205]["SelectedAnswerText"]);   // an untouched slider answers its minimum (1..7)
            Assert.True((bool)answers[210]["IsSkipped"] && answers[210]["SelectedAnswerText"].Type == JTokenType.Null);
            Assert.Equal("Not at all", (string)answers[211]["SelectedAnswerText"]);
        }
    }
}
