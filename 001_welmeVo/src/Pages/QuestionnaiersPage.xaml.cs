/*
 * Code-behind for a page that shows the survey view model's questionnaires either as a list or as
 * a path, switched by a segmented control. The constructor binds the page to the shared survey
 * view model, sets a back command and starts a local reload that raises a change notification for
 * Questionaries when it finishes. Tapping an unlocked list item or a path stop sets NeedSaveResult
 * and SelectedSurvey on the shared view model, then pushes a survey session page, all inside
 * RapidTapPreventor. Each segment switch animates the background and swaps the visible view; if
 * that throws, a catch block applies the same end state without animation.
 */
using System.Linq;
using welmeVo.Controls;
using welmeVo.ViewModel;
using Xamarin.Forms;
using System.Windows.Input;
using welmeVo.Pages.Views.ControlTemplates;
using welmeVo.Resources;
using welmeVo.Models.JsonModels.Responses;

namespace welmeVo.Pages
{
  public partial class QuestionnaiersPage : ContentPage, IBaseContentPage
  {
    /// <summary>
    /// Each setter returns early on an equal value, so OnPropertyChanged fires only on a real
    /// change.
    /// </summary>
    public ICommand BackCommand
    {
      get => backCommand;
      set
      {
        if (Equals(backCommand, value)) return;
        backCommand = value;
        OnPropertyChanged();
      }
    }
    public ICommand ForwardCommand
    {
      get => forwardCommand;
      set
      {
        if (Equals(forwardCommand, value)) return;
        forwardCommand = value;
        OnPropertyChanged();
      }
    }
    public bool HasForwardButton
    {
      get => hasForwardButton;
      set
      {
        if (hasForwardButton == value)
          return;

        hasForwardButton = value;
        OnPropertyChanged();
      }
    }
    public bool HasBackButton
    {
      get => hasBackButton;
      set
      {
        if (hasBackButton == value)
          return;

        hasBackButton = value;
        OnPropertyChanged();
      }
    }

    private ICommand backCommand = default;
    private ICommand forwardCommand = default;
    private bool hasForwardButton = false;
    /// <summary>
    /// The back button starts shown and the forward button hidden.
    /// </summary>
    private bool hasBackButton = true;

    /// <summary>
    /// Segment index last acted on; it starts at 0, so choosing segment 0 first does nothing.
    /// </summary>
    private int lastSelected = 0;
    public QuestionnaiersPage()
    {
      InitializeComponent();

      BindingContext = VMLocator.SurveyViewModel;
      NavigationPage.SetHasNavigationBar(this, false);

      BackCommand = new Command(() =>
      {
        // The path view is cleared before popping, as the hardware back button does.
        pathView.Clear();
        Navigation.PopAsync();
      });

      Title = AppResources.Questionnaires;


      // LoadSurveys is async void, so the constructor returns before the load completes.
      LoadSurveys();
    }

    async void LoadSurveys()
    {
      await VMLocator.SurveyViewModel.LocalDataManager.LoadLocalSurveys();
      VMLocator.SurveyViewModel.RaisePropertyChanged("Questionaries");
    }

    protected override bool OnBackButtonPressed()
    {
      pathView.Clear();
      return base.OnBackButtonPressed();
    }
    private void Segment_ValueChanged(object o, System.EventArgs e)
    {
      // Re-choosing the current segment replays nothing; an index other than 0 or 1 switches no
      // view but is still stored.
      if (SegControl.SelectedSegment == lastSelected) return;
      switch (SegControl.SelectedSegment)
      {
        case 0:
          ShowListView();
          break;
        case 1:
            ShowPathView();
          break;
       
      }
      lastSelected = SegControl.SelectedSegment;
    }


    async void lv_ItemTapped(object s, ItemTappedEventArgs e)
    {
      await VMLocator.SurveyViewModel.RapidTapPreventor(async () =>
      {
        var selectedItem = e.Item as SurveyDetailResModel;
        // Locked surveys ignore the tap.
        if (!selectedItem.IsUnlocked) return;

        // A completed survey opens with NeedSaveResult false, so its result is not saved again.
        VMLocator.SurveyViewModel.NeedSaveResult = !selectedItem.IsCompleted;
        VMLocator.SurveyViewModel.SelectedSurvey = selectedItem;

        await Navigation.PushAsync(new SurveySessionPage());
      });
    }
    async void pathView_OnPathItemSelected(object sender, QuestSelectedArg e)
    {
      // If no reloaded questionnaire has the stop's ID, the stop's own item is used.
      await VMLocator.SurveyViewModel.RapidTapPreventor(async () =>
      {
        // A stop keeps the questionnaire it was drawn with; the reloaded one says whether it is completed.
        var selectedItem = VMLocator.SurveyViewModel.Questionaries.FirstOrDefault(q => q.ID == ((SurveyDetailResModel)e.SeletedItem).ID) ?? e.SeletedItem as SurveyDetailResModel;
        VMLocator.SurveyViewModel.NeedSaveResult = !selectedItem.IsCompleted;
        VMLocator.SurveyViewModel.SelectedSurvey = selectedItem;

        await Navigation.PushAsync(new SurveySessionPage());
      });
    }
    async void ShowListView()
    {
      try
      {
        pathView.Opacity = 0;
        SegControl.SelectedColor = (Color)Application.Current.Resources["DarkGrayishColor"];
        // Fades the background from PinkColor to GrayishColor over 300 ms; ShowPathView runs the
        // reverse over 200 ms.
        await this.ColorTo((Color)Application.Current.Resources["PinkColor"],
                           (Color)Application.Current.Resources["GrayishColor"],
                            (v) => { BackgroundColor = v; }, 300);

        // Undoes the -9000 shift that ShowPathView applies.
        listContent.TranslationX = 0;
        listContent.Opacity = 1;
      }
      catch
      {
        // Applies the same end state directly when the animation throws.
        pathView.Opacity = 0;
        SegControl.SelectedColor = (Color)Application.Current.Resources["DarkGrayishColor"];
        this.BackgroundColor = (Color)Application.Current.Resources["GrayishColor"];

        listContent.TranslationX = 0;
        listContent.Opacity = 1;
      }

    }
    async void ShowPathView()
    {
      try
      {
        listContent.Opacity = 0;
        // Besides hiding the list, this moves it far off to the left; ShowListView resets it to 0.
        listContent.TranslationX = -9000;
        SegControl.SelectedColor = (Color)Application.Current.Resources["LightPinkColor"];
        await this.ColorTo((Color)Application.Current.Resources["GrayishColor"],
                           (Color)Application.Current.Resources["PinkColor"],
                            (v) => { BackgroundColor = v; }, 200);

        // The fade is not awaited, so the method returns while it runs.
        pathView.FadeTo(1, 300, Easing.SinInOut);
      }
      catch
      {
        listContent.Opacity = 0;
        listContent.TranslationX = -9000;
        SegControl.SelectedColor = (Color)Application.Current.Resources["LightPinkColor"];
        this.BackgroundColor = (Color)Application.Current.Resources["PinkColor"];
        pathView.Opacity = 1;
      }
    }
  }
}
