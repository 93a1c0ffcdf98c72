using System;
using System.Globalization;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Resources
{
    /// <summary>
    /// Strongly typed access to AppResources.resx (English) and AppResources.es.resx (Spanish).
    /// Culture null follows the thread's UI culture, which ILocaleSetter sets. Also the XAML
    /// markup extension {resources:AppResources Key}, which gives the string of Key; x:Static
    /// and the extension look the name up as the same type.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class AppResources : IMarkupExtension<string>
    {
        static ResourceManager resourceManager;
        public static ResourceManager ResourceManager => resourceManager ?? (resourceManager = new ResourceManager("welmeVo.Resources.AppResources", typeof(AppResources).Assembly));
        public static CultureInfo Culture { get; set; }

        public string Key { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider) => ResourceManager.GetString(Key, Culture) ?? Key;

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);

        public static string About => ResourceManager.GetString("About", Culture);
        public static string AboutTerms => ResourceManager.GetString("AboutTerms", Culture);
        public static string Agree => ResourceManager.GetString("Agree", Culture);
        public static string Allow => ResourceManager.GetString("Allow", Culture);
        public static string AppVersion => ResourceManager.GetString("AppVersion", Culture);
        public static string Cancel => ResourceManager.GetString("Cancel", Culture);
        public static string Close => ResourceManager.GetString("Close", Culture);
        public static string ConError => ResourceManager.GetString("ConError", Culture);
        public static string DataCollection => ResourceManager.GetString("DataCollection", Culture);
        public static string Deny => ResourceManager.GetString("Deny", Culture);
        public static string ExpiredSurveyBody => ResourceManager.GetString("ExpiredSurveyBody", Culture);
        public static string ExpiredSurveyTitle => ResourceManager.GetString("ExpiredSurveyTitle", Culture);
        public static string Followup => ResourceManager.GetString("Followup", Culture);
        public static string Hours => ResourceManager.GetString("Hours", Culture);
        public static string InternetErrorMsg => ResourceManager.GetString("InternetErrorMsg", Culture);
        public static string LastDataUpdate => ResourceManager.GetString("LastDataUpdate", Culture);
        public static string List => ResourceManager.GetString("List", Culture);
        public static string LocationTrackingPrompt => ResourceManager.GetString("LocationTrackingPrompt", Culture);
        public static string Minutes => ResourceManager.GetString("Minutes", Culture);
        public static string MustAnswer => ResourceManager.GetString("MustAnswer", Culture);
        public static string No => ResourceManager.GetString("No", Culture);
        public static string Other => ResourceManager.GetString("Other", Culture);
        public static string Overal => ResourceManager.GetString("Overal", Culture);
        public static string OverallProgress => ResourceManager.GetString("OverallProgress", Culture);
        public static string Packs => ResourceManager.GetString("Packs", Culture);
        public static string Path => ResourceManager.GetString("Path", Culture);
        public static string Points => ResourceManager.GetString("Points", Culture);
        public static string PointsCollected => ResourceManager.GetString("PointsCollected", Culture);
        public static string Progress => ResourceManager.GetString("Progress", Culture);
        public static string PurposeOfStudy => ResourceManager.GetString("PurposeOfStudy", Culture);
        public static string Puzzle => ResourceManager.GetString("Puzzle", Culture);
        public static string Questionnaires => ResourceManager.GetString("Questionnaires", Culture);
        public static string ReloadNotifications => ResourceManager.GetString("ReloadNotifications", Culture);
        public static string Save => ResourceManager.GetString("Save", Culture);
        public static string ServiceRunning => ResourceManager.GetString("ServiceRunning", Culture);
        public static string SkipMsg => ResourceManager.GetString("SkipMsg", Culture);
        public static string Surveys => ResourceManager.GetString("Surveys", Culture);
        public static string Terms => ResourceManager.GetString("Terms", Culture);
        public static string Tutorial => ResourceManager.GetString("Tutorial", Culture);
        public static string VideoTutorial => ResourceManager.GetString("VideoTutorial", Culture);
        public static string Yes => ResourceManager.GetString("Yes", Culture);
        public static string Announcements => ResourceManager.GetString("Announcements", Culture);
        public static string SessionName => ResourceManager.GetString("SessionName", Culture);
        public static string StartSession => ResourceManager.GetString("StartSession", Culture);
        public static string StopSession => ResourceManager.GetString("StopSession", Culture);
        public static string Ok => ResourceManager.GetString("Ok", Culture);
        public static string Record => ResourceManager.GetString("Record", Culture);
        public static string Stop => ResourceManager.GetString("Stop", Culture);
    }
}
