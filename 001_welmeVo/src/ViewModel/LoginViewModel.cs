/*
 * Drives the login screen: it finds the available servers, lets the user pick a group, a study
 * pack and a language, then signs in and moves on to the terms page. InitGroups gets the server
 * list and asks every server for its group info at the same time, adding each answer to Groups.
 * Choosing a group points the static Constants URLs at that server, saves them to CrossSettings
 * and loads its Packs. SignIn checks the selections and credentials, posts the login, builds
 * CurrentUser, then runs GetTerms, which reads cached terms or fetches them before pushing
 * TermsPage. The signed-in user and the terms are kept in CrossSettings under "UserData" and
 * "AboutPageData".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using welmeVo.Models.JsonModels;
using System;
using welmeVo.Pages;
using Xamarin.Forms;
using welmeVo.Models.Enums;
using welmeVo.Models.JsonModels.Requests;
using CommonServiceLocator;
using welmeVo.Utils.Services;
using Plugin.Settings;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Models.DbModels;

namespace welmeVo.ViewModel
{
    public class LoginViewModel : BaseViewModel
    {
        public LoginViewModel()
        {
            // "UserData" is the key SaveUser writes, so a user saved in an earlier session is
            // restored here without signing in again.
            var userSettings = CrossSettings.Current.GetValueOrDefault("UserData", string.Empty);

            if (!string.IsNullOrEmpty(userSettings))
            {
                CurrentUser = JsonConvert.DeserializeObject<UserModel>(userSettings);
                AppCenter.SetUserId(CurrentUser.Login);
            }
            else
                OnLanguageSelected(); // the language picker starts on English (index 0)
        }

        #region Properties

        public Action MainPageOnLoaded
        {
            get => _mainPageOnLoaded;
            set
            {
                if (Equals(_mainPageOnLoaded, value))
                    return;
                _mainPageOnLoaded = value;
                RaisePropertyChanged(nameof(MainPageOnLoaded));
            }
        }

        public Func<Task> OnLoginSuccess
        {
            get => _onLoginSuccess;
            set
            {
                if (Equals(_onLoginSuccess, value))
                    return;
                _onLoginSuccess = value;
                RaisePropertyChanged(nameof(OnLoginSuccess));
            }
        }

        public UserModel CurrentUser
        { 
            get => _currentUser;
            set
            {
                if (Equals(_currentUser, value))
                    return;
                _currentUser = value;
                RaisePropertyChanged(nameof(CurrentUser));
            }
        }

        public TermsAboutModel TermsAbout
        {
            // Loads lazily: while the in-memory copy is not loaded, every read checks the
            // "AboutPageData" setting again, and if that is empty the unloaded default from the
            // field is returned.
            get
            {
                if (!_termsAbout.IsLoaded)
                {
                    var tempTerms = CrossSettings.Current.GetValueOrDefault("AboutPageData", "");

                    if (!string.IsNullOrEmpty(tempTerms))
                        _termsAbout = JsonConvert.DeserializeObject<TermsAboutModel>(tempTerms);
                }

                return _termsAbout;
            }
            set
            {
                if (Equals(_termsAbout, value))
                    return;
                _termsAbout = value;
                RaisePropertyChanged(nameof(TermsAbout));
                // IsLoaded is set before the model is serialized, so the saved copy is taken with
                // the flag already set, and later getter calls skip the settings lookup.
                _termsAbout.IsLoaded = true;
                CrossSettings.Current.AddOrUpdateValue("AboutPageData", JsonConvert.SerializeObject(_termsAbout));
            }
        }

        public string Login
        {
            get => _login;
            set
            {
                if (string.Equals(_login, value, StringComparison.Ordinal))
                    return;
                _login = value;
                RaisePropertyChanged(nameof(Login));
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal))
                    return;
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public ObservableCollection<GroupInfoModel> Groups
        {
            get => _groups;
            set
            {
                if (Equals(_groups, value))
                    return;
                _groups = value;
                RaisePropertyChanged(nameof(Groups));
            }
        }

        public GroupInfoModel SelectedGroup
        {
            get => _selectedGroup;
            set
            {
                if (Equals(_selectedGroup, value))
                    return;
                _selectedGroup = value;
                RaisePropertyChanged(nameof(SelectedGroup));
                // OnGroupSelected reads SelectedGroup.Server, so this setter expects a non-null
                // group; it repoints the API and reloads Packs each time the group changes.
                OnGroupSelected();
            }
        }

        public List<StudyPack> Packs
        {
            get => _packs;
            set
            {
                if (Equals(_packs, value))
                    return;
                _packs = value;
                // HasPacks is derived from Packs, so its change is raised here too, which lets
                // bindings to it refresh.
                RaisePropertyChanged("HasPacks");
                RaisePropertyChanged(nameof(Packs));
            }
        }

        public StudyPack SelectedPack
        {
            get => _selectedPack;
            set
            {
                if (Equals(_selectedPack, value))
                    return;
                _selectedPack = value;
                RaisePropertyChanged(nameof(SelectedPack));
            }
        }

        /// <summary>
        /// Requires Packs to be non-null; the field starts as an empty list, so this is false until
        /// a group with packs is chosen.
        /// </summary>
        public bool HasPacks => Packs.Any();

        public int SelectedLangIndex
        {
            get => _selectedLangIndex;
            set
            {
                if (_selectedLangIndex == value)
                    return;
                _selectedLangIndex = value;
                RaisePropertyChanged(nameof(SelectedLangIndex));
                // Index 0 selects English and any other index selects Spanish; see
                // OnLanguageSelected.
                OnLanguageSelected();
            }
        }

        public string GroupStr
        {
            get => _groupStr;
            set
            {
                if (string.Equals(_groupStr, value, StringComparison.Ordinal))
                    return;
                _groupStr = value;
                RaisePropertyChanged(nameof(GroupStr));
            }
        }

        public string PackStr
        {
            get => _packStr;
            set
            {
                if (string.Equals(_packStr, value, StringComparison.Ordinal))
                    return;
                _packStr = value;
                RaisePropertyChanged(nameof(PackStr));
            }
        }

        public string LoginStr
        {
            get => _loginStr;
            set
            {
                if (string.Equals(_loginStr, value, StringComparison.Ordinal))
                    return;
                _loginStr = value;
                RaisePropertyChanged(nameof(LoginStr));
            }
        }

        public string PasswordStr
        {
            get => _passwordStr;
            set
            {
                if (string.Equals(_passwordStr, value, StringComparison.Ordinal))
                    return;
                _passwordStr = value;
                RaisePropertyChanged(nameof(PasswordStr));
            }
        }

        public string LoginButtonStr
        {
            get => _loginButtonStr;
            set
            {
                if (string.Equals(_loginButtonStr, value, StringComparison.Ordinal))
                    return;
                _loginButtonStr = value;
                RaisePropertyChanged(nameof(LoginButtonStr));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// The checks run in order: group, then whether the group has any packs, then the chosen
        /// pack, then credentials. Each early return still passes through finally, so IsBusy is
        /// always cleared.
        /// </summary>
        public async Task SignIn()
            => await RapidTapPreventor(async () =>
            {
                try
                {
                    IsBusy = true;

                    if (SelectedGroup == null)
                    {
                        await Page.DisplayAlert("Error", "Please select group.", "Close");
                        return;
                    }

                    if (HasPacks)
                    {
                        if (SelectedPack == null)
                        {
                            await Page.DisplayAlert("Error", "Please select pack.", "Close");
                            return;
                        }
                    }
                    else
                    {
                        await Page.DisplayAlert("Error", "Please select server with study packs.", "Close");
                        return;
                    }

                    if (string.IsNullOrEmpty(Login) || string.IsNullOrEmpty(Password))
                    {
                        await Page.DisplayAlert("Error", "Login or Password cannot be empty", "Close");
                        return;
                    }

                    var platformInfoService = ServiceLocator.Current.GetInstance<IPlatformInfoService>();

                    var loginResult = await PostData<LoginResponse>("User/Login", new LoginRequest()
                    {
                        Login = Login,
                        Password = Password,
                        DeviceToken = CrossSettings.Current.GetValueOrDefault(Constants.PUSH_DEVICE_TOKEN_KEY, string.Empty),
                        Platform = platformInfoService.OS == "iOS" ? "iOS" : "Android",
                        TimeZoneUtcOffsetString = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).ToString(),
                        PackId = SelectedPack.ID
                    }, false, true);

                    if (loginResult.Success)
                    {
                        CurrentUser = new UserModel
                        {
                            ID = loginResult.ID,
                            Login = loginResult.Login,
                            FirstName = loginResult.FirstName,
                            LastName = loginResult.LastName,
                            Pack = SelectedPack,
                            SelectedLanguage = selectedLang,
                            VideoUrl = loginResult.VideoUrl
                        };

                        // CurrentUser is built here but not written to "UserData"; only SaveUser
                        // does that.
                        CrossSettings.Current.AddOrUpdateValue("UserExist", true);
                        AppCenter.SetUserId(loginResult.Login);

                        // The navigation runs only through GetTerms' callback, so if the terms
                        // cannot be fetched, no page is pushed and the entered login and password
                        // stay filled in.
                        await GetTerms((async () =>
                        {
                            await Navigation.PushAsync(new TermsPage
                            {
                                OnLoginSuccess = OnLoginSuccess
                            });

                            Login = string.Empty;
                            Password = string.Empty;
                        }));
                    }
                }
                finally
                {
                    IsBusy = false;
                }
            });

        #endregion

        #region Methods

        /// <summary>
        /// Holds the last applied language so SignIn can store it in CurrentUser.SelectedLanguage;
        /// it keeps the enum's default until OnLanguageSelected runs.
        /// </summary>
        LangEnum selectedLang;
        private void OnLanguageSelected()
        {
            // Sets the platform locale and the screen labels together. The labels go through their
            // properties so bound views get change notifications.
            var locale = ServiceLocator.Current.GetInstance<ILocaleSetter>();
            if (SelectedLangIndex == 0)
            {
                locale.SetLocale("en");

                GroupStr = "Group";
                PackStr = "Packs";
                LoginStr = "Login";
                PasswordStr = "Password";
                LoginButtonStr = "SIGN IN";
                selectedLang = LangEnum.En;
            }
            else
            {
                locale.SetLocale("es");

                GroupStr = "Grupo";
                PackStr = "Paquete de notificaciones";
                LoginStr = "Usuario";
                PasswordStr = "Contraseña";
                LoginButtonStr = "Registrarse";
                selectedLang = LangEnum.Es;
            }
        }

        /// <summary>
        /// If the terms are already loaded, the callback runs at once. Otherwise they are fetched,
        /// stored through the TermsAbout setter (which saves them), and the callback runs only when
        /// the fetch succeeds.
        /// </summary>
        public async Task GetTerms(Func<Task> onComplete = null)
        {
            if (TermsAbout.IsLoaded)
            {
                // The callback is awaited, so GetTerms returns once that work finishes.
                if (onComplete != null)
                    await onComplete();
                return;
            }

            var termsResult = await GetList<ResultResponse<TermsAboutModel>>("User/GetTerms");

            if(termsResult.Success)
            {
                TermsAbout = termsResult.Result;
                if (onComplete != null)
                    await onComplete();
            }
        }

        public void SaveUser()
        {
            // Serializes the whole CurrentUser, including the chosen Pack and language, for the
            // constructor to restore.
            var userSettings = JsonConvert.SerializeObject(CurrentUser);

            CrossSettings.Current.AddOrUpdateValue("UserData", userSettings);
        }

        private void OnGroupSelected()
        {
            if (SelectedGroup.Server.Contains("localhost") || SelectedGroup.Server.Contains("10.0.2.2:"))
            {
                if (Groups.ElementAtOrDefault(1) != null)
                {
                    Constants.PushNotificationUrl = Groups[1].Server;
                }
            }
            else
            {
                Constants.PushNotificationUrl = SelectedGroup.Server;
            }

            Constants.ApiUrl = SelectedGroup.Server + "/api/";
            Constants.ServerName = SelectedGroup.GroupName;

            // The three values are saved so they survive a restart alongside the saved user.
            CrossSettings.Current.AddOrUpdateValue("PushNotificationUrl", Constants.PushNotificationUrl);
            CrossSettings.Current.AddOrUpdateValue("ApiUrl", Constants.ApiUrl);       
            CrossSettings.Current.AddOrUpdateValue("ServerName", Constants.ServerName);

            Packs = SelectedGroup.Packs;
            // Raised again because the Packs setter returns early when the same list is assigned,
            // and then it would not have raised HasPacks.
            RaisePropertyChanged("HasPacks");
        }

        public async Task InitGroups()
        {
            IsBusy = true;
            // Waits two seconds before asking for the server list, with IsBusy already set.
            await Task.Delay(2000);
            var Servers = new List<string>();

            try
            {
                Servers = await ServiceLocator.Current.GetInstance<IAppSettingsService>().GetWelmevoServers();
            }
            catch (Exception ex)
            {
                // If the server list cannot be fetched, the error is tracked and an alert is
                // shown. Servers stays empty, so no group requests are made and WhenAll finishes
                // at once.
                Crashes.TrackError(ex);
                await Page.DisplayAlert("Error", "We cannot contact our servers right now, please try again later", "Close");
            }

            var serverTasks = new List<Task>();

            // All group-info requests start at once and run side by side. Groups is not cleared
            // first, so calling this again appends the groups again.
            foreach(var server in Servers)
            {
                serverTasks.Add(AddServerInfo(server));
            }

            await Task.WhenAll(serverTasks);

            IsBusy = false;
        }

        /// <summary>
        /// Collects one server's group info into Groups; errors are caught here so that one
        /// unreachable server does not fault the WhenAll in InitGroups.
        /// </summary>
        private async Task AddServerInfo(string server)
        {
            // Constants.ApiUrl is set to this server before the request. The console line and the
            // error message read it back, and OnGroupSelected later sets it to the chosen group's
            // server.
            Constants.ApiUrl = server + "/api/";

            try
            {
                var groupInfoResult = await GetList<ResultResponse<GroupInfoModel>>("SetupData/GetGroupInfo");

                Console.WriteLine("Success " + Constants.ApiUrl + "SetupData/GetGroupInfo");

                if (groupInfoResult.Success)
                {
                    // The server's base address is stored on the group so OnGroupSelected can
                    // build the API and push URLs from it.
                    groupInfoResult.Result.Server = server;

                    if(groupInfoResult.Result.GroupName == null)
                    {
                        // A missing name becomes an empty string, so later code reading GroupName,
                        // such as OnGroupSelected when it sets ServerName, gets a string instead
                        // of null.
                        groupInfoResult.Result.GroupName = "";
                    }

                    Groups.Add(groupInfoResult.Result);
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(new Exception("Could not connect to " + Constants.ApiUrl + "SetupData/GetGroupInfo", ex));
            }
        }


        #endregion


        #region Fiels
        Action _mainPageOnLoaded;
        Func<Task> _onLoginSuccess;
        UserModel _currentUser;
        string _login;
        string _password;
        GroupInfoModel _selectedGroup;
        StudyPack _selectedPack;
        /// <summary>
        /// Starts as an unloaded, non-null model so the TermsAbout getter can check IsLoaded before
        /// anything is saved or fetched.
        /// </summary>
        TermsAboutModel _termsAbout = new TermsAboutModel();
        /// <summary>
        /// Created up front because AddServerInfo adds to it directly and never replaces it.
        /// </summary>
        ObservableCollection<GroupInfoModel> _groups = new ObservableCollection<GroupInfoModel>();
        List<StudyPack> _packs = new List<StudyPack>();
        int _selectedLangIndex;
        /// <summary>
        /// The label defaults are the English strings, matching language index 0, so they are
        /// correct before OnLanguageSelected runs, including for a restored user.
        /// </summary>
        string _groupStr = "Group";
        string _packStr = "Packs";
        string _loginStr = "Login";
        string _passwordStr = "Password";
        string _loginButtonStr = "SIGN IN";
        #endregion
    }
}
