using System;

namespace welmeVo
{
    /// <summary>
    /// Settings keys and values shared by the app; the server URLs are set at group selection and
    /// restored from settings at start.
    /// </summary>
    public static class Constants
    {
        public static string ApiUrl { get; set; } = "";
        public static string PushNotificationUrl { get; set; } = "";
        public static string ServerName { get; set; } = "";

        public const string Notification_ID_FROM_NOTOIFICATION = "NotificationIdFromNotification";
        public const string AnnounID_From_RemoteNOTOIFICATION = "AnnouncementIdFromRemoteNotification";
        public const string SURVEY_NOTOIFICATION_RECEIVE_TIME = "SurveyNotificationReceiveTime";
        // The Firebase service stores the device token under this key.
        public const string PUSH_DEVICE_TOKEN_KEY = "PushToken";

        public static int ImageListIconSize { get; set; } = 120;
        public static int QuestionMainImageSize { get; set; } = 300;
        public static int QuestionMainImageMediumSize { get; set; } = 200;

        /// <summary>
        /// App Configuration store holding "LabsServers": the stand-in on this machine, whose
        /// address WELMEVO_APPCONFIG_ENDPOINT may change.
        /// </summary>
        public static string AzureAppConfigConnectionString =>
            "Endpoint=" + (Environment.GetEnvironmentVariable("WELMEVO_APPCONFIG_ENDPOINT") ?? "http://localhost:5080")
            + ";Id=welmevo-local;Secret=d2VsbWVWb0xvY2FsQXBwQ29uZmlnU2VjcmV0";
    }
}

namespace welmeVo.Models
{
    /// <summary>
    /// Target of SurveyRepository's Constants alias; inside welmeVo the names bind to
    /// welmeVo.Constants.
    /// </summary>
    public static class Constants
    {
    }
}
