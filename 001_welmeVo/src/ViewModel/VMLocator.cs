namespace welmeVo.ViewModel
{
    /// <summary>
    /// One shared instance of each view model, made on first use.
    /// </summary>
    public static class VMLocator
    {
        static LoginViewModel _loginVM;
        static SurveyViewModel _surveyViewModel;
        static AnnouncementViewModel _annoncementViewModel;

        public static LoginViewModel LoginVM => _loginVM ?? (_loginVM = new LoginViewModel());

        public static SurveyViewModel SurveyViewModel => _surveyViewModel ?? (_surveyViewModel = new SurveyViewModel());

        public static AnnouncementViewModel AnnoncementViewModel => _annoncementViewModel ?? (_annoncementViewModel = new AnnouncementViewModel());
    }
}
