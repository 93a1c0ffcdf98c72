// Stands in for the welmeVo study servers (the web API the app calls under <server>/api/) and for
// the Azure App Configuration store that lists them (GET /kv/LabsServers). One process serves every
// lab group of Data/study.json under http://localhost:PORT/<group key>/api/, answers with the data
// it ships, and keeps what the app sends in memory and as JSON files in the output folder.
// Usage: Server [port=5080] [output folder=./server-data]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using welmeVo.Models.DbModels;
using welmeVo.Models.JsonModels;
using welmeVo.Models.JsonModels.Requests;
using welmeVo.Models.JsonModels.Responses;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var outDir = Path.GetFullPath(args.Length > 1 ? args[1] : "server-data");
var baseUrl = $"http://localhost:{port}";
var dataDir = Path.Combine(AppContext.BaseDirectory, "Data");
var study = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "study.json")).Replace("{server}", baseUrl));
var startUtc = DateTime.UtcNow;
// The study's clock: real time plus what POST /clock?minutes=N has let pass (for tests of later study events).
var clock = TimeSpan.Zero;
DateTime Now() => DateTime.UtcNow + clock;
// The study's dates count from the start: whole UTC days from its date, or minutes from its instant.
DateTime Day(JToken days) => startUtc.Date.AddDays((int?)days ?? 0);
DateTime At(JToken minutes) => startUtc.AddMinutes((double?)minutes ?? 0);
var en = CultureInfo.GetCultureInfo("en-US");
// The app writes dates as "MM/dd/yyyy H:mm:ss" in UTC (AppWebService); its own date strings use en-US.
var dates = new IsoDateTimeConverter { Culture = en, DateTimeFormat = "MM/dd/yyyy H:mm:ss", DateTimeStyles = DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal };
DateTime Since(string s) => DateTime.TryParse(s, en, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue;

// What the app sends: one JSON array per kind, read back at start so ids outlive a restart.
Directory.CreateDirectory(outDir);
var store = Directory.GetFiles(outDir, "*.json").ToDictionary(Path.GetFileNameWithoutExtension, f => JArray.Parse(File.ReadAllText(f)));
JArray Rows(string kind) { lock (store) return store.TryGetValue(kind, out var a) ? a : store[kind] = new JArray(); }
void Keep(string kind, object row)
{
    lock (store) { Rows(kind).Add(JObject.FromObject(row)); Write(kind); }
}
// Written whole, then moved in place, so a reader never sees a half-written file.
void Write(string kind) { lock (store) { var f = Path.Combine(outDir, kind + ".json"); File.WriteAllText(f + ".tmp", Rows(kind).ToString()); File.Move(f + ".tmp", f, true); } }
int NextId(string kind, string key, int first) => Rows(kind).Select(r => (int?)r[key] ?? 0).DefaultIfEmpty(first - 1).Max() + 1;

JObject Group(string lab) => study["Groups"].Cast<JObject>().FirstOrDefault(g => (string)g["Key"] == lab);
bool HasPack(string lab, int packId) => Group(lab)["Packs"].Any(p => (int)p["ID"] == packId);
IEnumerable<JObject> Users(string lab) => study["Users"].Cast<JObject>().Where(u => (string)u["Group"] == lab);
JObject UserById(string lab, int id) => Users(lab).FirstOrDefault(u => (int)u["ID"] == id);
JObject UserByLogin(string lab, string login) => Users(lab).FirstOrDefault(u => string.Equals((string)u["Login"], login, StringComparison.OrdinalIgnoreCase));

T Ok<T>(T r) where T : ResponseBase { r.Success = true; r.ServerDateUtc = Now(); return r; }
T Fail<T>(T r, string message) where T : ResponseBase { r.Success = false; r.ErrorMessage = message; r.ServerDateUtc = Now(); return r; }
IResult Json(object o, int status = 200) => Results.Content(JsonConvert.SerializeObject(o), "application/json", System.Text.Encoding.UTF8, status);
async Task<T> Body<T>(HttpRequest r) => JsonConvert.DeserializeObject<T>(await new StreamReader(r.Body).ReadToEndAsync(), dates);

StudySetupModel Setup(int packId)
{
    var st = study["StudySettings"];
    var settings = st.ToObject<StudySettings>();
    settings.StartDate = Day(st["StartDaysFromServerStart"]);
    settings.EndDate = Day(st["EndDaysFromServerStart"]);
    settings.PackId = packId;
    return new StudySetupModel
    {
        StudySettings = settings,
        SurveyTypes = study["SurveyTypes"].ToObject<List<SurveyType>>(),
        Notifications = study["Reminders"].Where(r => (int?)r["PackId"] is not int p || p == packId).Select(r =>
        {
            var n = r.ToObject<NotificationModel>();
            n.FireTimeUtc = At(r["FireAfterMinutes"]);
            n.Identifier = $"r{n.ID}-{n.FireTimeUtc:yyyyMMddHHmm}";
            return n;
        }).ToList(),
        HasLocationTracking = (bool?)study["HasLocationTracking"],
        HasSessionRecording = (bool?)study["HasSessionRecording"]
    };
}

// A survey is published AppearAfterMinutes after the start; its unlock date is the latest lock
// date change already made, else its own day (surveys without one open with the study).
DateTime UnlockDate(JObject s) =>
    Day(study["LockDateChanges"].LastOrDefault(c => (int)c["SurveyID"] == (int)s["ID"] && At(c["AfterMinutes"]) <= Now())?["UnlockDaysFromServerStart"]
        ?? s["UnlockDaysFromServerStart"] ?? study["StudySettings"]["StartDaysFromServerStart"]);
IEnumerable<JObject> Surveys(DateTime since) => study["Surveys"].Cast<JObject>()
    .Where(s => At(s["AppearAfterMinutes"]) is var at && at > since && at <= Now())
    .Select(s =>
    {
        var w = (JObject)s.DeepClone();
        w.Remove("AppearAfterMinutes"); w.Remove("UnlockDaysFromServerStart");
        w["UnlockDate"] = UnlockDate(s);
        return w;
    });
// Announcements appear and may be withdrawn later; a changed one since the date is sent again.
List<AnnouncementModel> Announcements(DateTime since, bool withRemoved) => study["Announcements"].Where(a =>
{
    var now = Now();
    var removed = a["RemovedAfterMinutes"] != null && At(a["RemovedAfterMinutes"]) <= now;
    var changed = removed ? At(a["RemovedAfterMinutes"]) : At(a["AppearAfterMinutes"]);
    return At(a["AppearAfterMinutes"]) <= now && changed > since && (withRemoved || !removed);
}).Select(a =>
{
    var m = a.ToObject<AnnouncementModel>();
    m.IsRemoved = a["RemovedAfterMinutes"] != null && At(a["RemovedAfterMinutes"]) <= Now();
    return m;
}).ToList();
List<UserProgress> Progresses(int userId, DateTime since, int except = 0)
{
    lock (store) return Rows("UserProgress").Where(p => (int)p["UserID"] == userId && (DateTime)p["ChangedUtc"] > since && (int)p["ID"] != except)
        .Select(p => p.ToObject<UserProgress>()).ToList();
}

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.UseUrls(baseUrl);
var app = builder.Build();
app.Use(async (ctx, next) =>
{
    await next();
    Console.WriteLine($"{DateTime.UtcNow:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
});

// Azure App Configuration: GET /kv/{key}?api-version=... (HMAC headers are not checked).
app.MapGet("/kv/{key}", (string key) => key != "LabsServers" ? Results.NotFound() : Results.Content(JsonConvert.SerializeObject(new
{
    key,
    label = (string)null,
    value = JsonConvert.SerializeObject(study["Groups"].Select(g => $"{baseUrl}/{g["Key"]}")),
    content_type = "application/json",
    etag = "labs-" + startUtc.Ticks,
    last_modified = startUtc,
    locked = false,
    tags = new { }
}), "application/vnd.microsoft.appconfig.kv+json"));

app.MapPost("/clock", (double minutes) => { clock += TimeSpan.FromMinutes(minutes); return Results.Ok(Now()); });

var contentTypes = new FileExtensionContentTypeProvider();
app.MapGet("/media/{file}", (string file) =>
{
    var path = Path.Combine(dataDir, "media", Path.GetFileName(file));
    return File.Exists(path) && contentTypes.TryGetContentType(path, out var type) ? Results.File(path, type) : Results.NotFound();
});

var api = app.MapGroup("/{lab}/api").AddEndpointFilter(async (ctx, next) =>
    Group((string)ctx.HttpContext.GetRouteValue("lab")) == null ? Json(Fail(new ResponseBase(), "Unknown lab group."), 404) : await next(ctx));

api.MapGet("SetupData/GetGroupInfo", (string lab) => Json(Ok(new ResultResponse<GroupInfoModel>
{
    Result = new GroupInfoModel { Server = $"{baseUrl}/{lab}", GroupName = (string)Group(lab)["GroupName"], Packs = Group(lab)["Packs"].ToObject<List<StudyPack>>() }
})));

api.MapPost("User/Login", async (string lab, HttpRequest r) =>
{
    var req = await Body<LoginRequest>(r) ?? new LoginRequest();
    var user = UserByLogin(lab, req.Login);
    var known = user != null && (string)user["Password"] == req.Password;
    Keep("Logins", new { Lab = lab, req.Login, req.PackId, req.Platform, req.DeviceToken, req.TimeZoneUtcOffsetString, Success = known && HasPack(lab, req.PackId), DateUtc = Now() });
    if (!known) return Json(Fail(new LoginResponse(), "Wrong login or password."));
    if (!HasPack(lab, req.PackId)) return Json(Fail(new LoginResponse(), "This pack is not part of the study group."));
    return Json(Ok(new LoginResponse { ID = (int)user["ID"], Login = (string)user["Login"], FirstName = (string)user["FirstName"], LastName = (string)user["LastName"], VideoUrl = (string)user["VideoUrl"] }));
});

api.MapGet("User/GetTerms", () => Json(Ok(new ResultResponse<TermsAboutModel> { Result = study["Terms"].ToObject<TermsAboutModel>() })));

api.MapGet("Surveys/GetSavedProgress", (string lab, int userId) => UserById(lab, userId) == null
    ? Json(Fail(new ListResponse<UserProgress> { ListResult = new() }, "Unknown user."))
    : Json(Ok(new ListResponse<UserProgress> { ListResult = Progresses(userId, DateTime.MinValue) })));

api.MapGet("Surveys/AllSurveys", (int excludeId) =>
    Json(Ok(new ListResponse<JObject> { ListResult = Surveys(DateTime.MinValue).Where(s => (int)s["ID"] != excludeId).ToList() })));

api.MapGet("SetupData/GetSetupDataApi", (string lab, int packId) => HasPack(lab, packId)
    ? Json(Ok(new ResultResponse<StudySetupModel> { Result = Setup(packId) }))
    : Json(Fail(new ResultResponse<StudySetupModel> { Result = new StudySetupModel { StudySettings = new StudySettings(), SurveyTypes = new(), Notifications = new() } }, "Unknown pack.")));

api.MapGet("Announcements/GetAnnouncements", (string lab, int userId) => UserById(lab, userId) == null
    ? Json(Fail(new ListResponse<AnnouncementModel> { ListResult = new() }, "Unknown user."))
    : Json(Ok(new ListResponse<AnnouncementModel> { ListResult = Announcements(DateTime.MinValue, false) })));

// Stores the uploaded surveys (one new id each, in order) and their progress, then returns what
// changed since the dates the app sent.
api.MapPost("DataSynchronizations/Sync", async (string lab, HttpRequest r) =>
{
    var req = await Body<SyncDataRequest>(r);
    if (req == null || UserById(lab, req.UserId) == null) return Json(Fail(new ResultResponse<SyncDataResponse<JObject>>(), "Unknown user."));
    if (!HasPack(lab, req.PackId)) return Json(Fail(new ResultResponse<SyncDataResponse<JObject>>(), "Unknown pack."));
    var since = Since(req.LastUpdateCheckedDateUtcString);
    var res = new SyncDataResponse<JObject> { ServerAddedUserSurveysIds = new(), ServerAddedUserProgressIds = new() };
    lock (store)
    {
        foreach (var us in req.LocalUserSurveys ?? new())
        {
            us.Id = NextId("UserSurveys", "Id", 1001);
            var row = JObject.FromObject(us);
            row["Lab"] = lab; row["PackId"] = req.PackId; row["ReceivedUtc"] = Now();
            Rows("UserSurveys").Add(row);
            res.ServerAddedUserSurveysIds.Add(us.Id);
        }
        if (req.AssociatedProgressObject is UserProgress p)
        {
            var old = Rows("UserProgress").FirstOrDefault(x => p.ID > 0 && (int)x["ID"] == p.ID);
            if (old == null) p.ID = NextId("UserProgress", "ID", 501); else old.Remove();
            if (p.UserID == 0) p.UserID = req.UserId;
            var row = JObject.FromObject(p);
            row["ChangedUtc"] = Now();
            Rows("UserProgress").Add(row);
            res.ServerAddedUserProgressIds.Add(p.ID);
        }
        Write("UserSurveys"); Write("UserProgress");
    }
    res.StudySetupData = Setup(req.PackId);
    res.UserProgresses = Progresses(req.UserId, Since(req.LastUpdateCheckedForUserSurveyProgressDateUtcString), res.ServerAddedUserProgressIds.FirstOrDefault());
    res.Announcements = Announcements(since, true);
    res.Surveys = Surveys(since).ToList();
    res.QuestLockDates = study["LockDateChanges"].Where(c => At(c["AfterMinutes"]) is var at && at > since && at <= Now())
        .Select(c => new LockDateModel { ID = (int)c["SurveyID"], UnlockDate = Day(c["UnlockDaysFromServerStart"]) }).ToList();
    return Json(Ok(new ResultResponse<SyncDataResponse<JObject>> { Result = res }));
});

// Every table and phone-data stream: Save{Accelometers,Gyros,Steps,...,Calls,...}Data.
api.MapPost("DataSynchronizations/Save{stream}Data", async (string lab, string stream, HttpRequest r) =>
{
    var req = await Body<DesertationRequest<JObject>>(r);
    var exists = UserByLogin(lab, req?.UserLogin) != null;
    if (exists) Keep($"Save{stream}Data", new { Lab = lab, req.UserLogin, ReceivedUtc = Now(), Rows = req.ListOfItems ?? new() });
    return Json(Ok(new ResultResponse<DesertationResponse> { Result = new DesertationResponse { UserLoginExist = exists } }));
});

// Audio/video of an answered question; the fields come as headers (Plugin.FileUploader) or form fields.
api.MapPost("Surveys/SaveFile", async (string lab, HttpRequest r) =>
{
    var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
    string Field(string k) => r.Headers.TryGetValue(k, out var v) ? v.ToString() : form?[k].ToString();
    int.TryParse(Field("UserSurveyID"), out var userSurveyId);
    int.TryParse(Field("QuestionID"), out var questionId);
    var file = form?.Files.FirstOrDefault();
    if (file == null) return Json(Fail(new ResponseBase(), "No file."));
    bool known; lock (store) known = Rows("UserSurveys").Any(u => (int)u["Id"] == userSurveyId && (string)u["Lab"] == lab);
    if (!known) return Json(Fail(new ResponseBase(), "Unknown user survey."));
    var saved = Path.Combine(outDir, "files", $"{userSurveyId}_{questionId}_{Path.GetFileName(file.FileName)}");
    Directory.CreateDirectory(Path.GetDirectoryName(saved));
    await using (var fs = File.Create(saved)) await file.CopyToAsync(fs);
    Keep("Files", new { Lab = lab, UserSurveyID = userSurveyId, QuestionID = questionId, FileType = Field("FileType"), file.FileName, file.Length, SavedAs = saved, ReceivedUtc = Now() });
    return Json(Ok(new ResponseBase()));
});

api.MapPut("Announcements/installations", async (string lab, HttpRequest r) =>
{
    var inst = JObject.Parse(await new StreamReader(r.Body).ReadToEndAsync());
    lock (store) Rows("Installations").Where(i => (string)i["InstallationId"] == (string)inst["InstallationId"]).ToList().ForEach(i => i.Remove());
    inst["Lab"] = lab; inst["ReceivedUtc"] = Now();
    Keep("Installations", inst);
    return Results.Ok();
});

api.MapDelete("Announcements/installations/{installationId}", (string installationId) =>
{
    lock (store) Rows("Installations").Where(i => (string)i["InstallationId"] == installationId).ToList().ForEach(i => i.Remove());
    Write("Installations");
    return Results.Ok();
});

Console.WriteLine($"welmeVo server stand-in on {baseUrl} (App Configuration: Endpoint={baseUrl}), keeping data in {outDir}");
app.Run();
