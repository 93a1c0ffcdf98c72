/*
 * Draws a path of twelve numbered quest markers over a background image, placing each marker as a
 * fraction of the image's measured size and styling it as locked, unlocked or completed from the
 * matching survey item. The constructor starts a fire-and-forget setup that waits briefly,
 * measures the image, derives the image width, marker size and horizontal offset, and then adds an
 * icon, a label overlay and, for unlocked items only, a TaggedButton at each position. Unlocked
 * items are stored with their controls and watched for IsCompleted changes so their icon can
 * switch to the completed look. A button click raises OnPathItemSelected with its item, and Clear
 * detaches the change handlers.
 */
using welmeVo.Models.JsonModels.Responses;
using welmeVo.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuestionnairePathListView : ContentView
    {

        /// <summary>
        /// These are set once in AddCircles and read by every AddCircle call, so they must be
        /// computed before any marker is placed.
        /// </summary>
        private double imgWidth, circleWH, xOffset, backgroundImageHeight;

        /// <summary>
        /// Holds an entry only for unlocked items; Add throws if the same key is placed twice.
        /// </summary>
        private Dictionary<SurveyDetailResModel, TupleControls> dicImages = new Dictionary<SurveyDetailResModel, TupleControls>();
        public QuestionnairePathListView()
        {
            InitializeComponent();
            // AddCircles is async void, so the constructor returns before any marker exists, and
            // the caller cannot observe exceptions from the setup.
            AddCircles();
        }


        private async void AddCircles()
        {
            // The delay gives layout time to size backImg and rootLayout, whose Height and Width
            // the following lines read.
            await Task.Delay(500);
            backgroundImageHeight = backImg.Height;

            // Example: with an image height of 1000, imgWidth is floor(563.38) = 563, circleWH is
            // 137.935, and a rootLayout width of 763 gives xOffset = (763 - 563) / 2 = 100.
            imgWidth = (Math.Floor(0.56338f * backgroundImageHeight));

            circleWH = imgWidth * 0.245;

            xOffset = (rootLayout.Width - imgWidth) / 2;

            // ElementAtOrDefault yields null when fewer than twelve items exist, and that marker
            // is then drawn locked with no button.
            var questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(0);
            // Example with the numbers above: marker 1 goes at x = 563 * 0.2 + 100 = 212.6 and y =
            // 1000 * 0.0178 = 17.8.
            this.AddCircle(0.2, 0.0178, "1", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(1);
            this.AddCircle(0.471, 0.0336, "2", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(2);
            this.AddCircle(0.588, 0.1746, "3", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(3);
            this.AddCircle(0.354, 0.274, "4", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(4);
            this.AddCircle(0.067, 0.346, "5", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(5);
            this.AddCircle(0.294, 0.445, "6", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(6);
            this.AddCircle(0.57, 0.43, "7", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(7);
            this.AddCircle(0.667, 0.576, "8", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(8);
            this.AddCircle(0.412, 0.625, "9", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(9);
            this.AddCircle(0.145, 0.653, "10", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(10);
            this.AddCircle(0.253, 0.805, "11", questItem);

            questItem = VMLocator.SurveyViewModel.Questionaries.ElementAtOrDefault(11);
            this.AddCircle(0.547, 0.787, "12", questItem);
        }

    private void AddCircle(double xPercent, double yPercent, string lblText, SurveyDetailResModel questItem)
        {
            // Null means locked, covering both a missing item and one that is not unlocked; true
            // or false is taken from IsCompleted only for unlocked items.
            bool? isCompleted = null;
            if (questItem!= null && questItem.IsUnlocked)
            {
                isCompleted = questItem.IsCompleted;
            }

            var img = new Image();

            if (isCompleted == null)
            {
                img.Source = "lockedQuest.png";
            }
            else if (isCompleted == true)
            {
                img.Source = "completedQuest.png";
            }
            else
            {
                img.Source = "unlockedQuest.png";
            }
            // x is scaled by the derived image width and shifted by the centering offset, while y
            // is scaled by the full image height with no vertical offset.
            var xLayout = (imgWidth * xPercent) + xOffset;
            var yLayout = (backgroundImageHeight * yPercent);

            // With no flags, the bounds are absolute units rather than proportions of the layout.
            AbsoluteLayout.SetLayoutFlags(img, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(img, new Rectangle(xLayout, yLayout, circleWH, circleWH));
            this.rootLayout.Children.Add(img);


            var lblImg = new ContentView();
            // On iOS the label is pushed down 5 units for every marker that is not completed.
            if (Device.OS == TargetPlatform.iOS && isCompleted != true)
            {
                lblImg.Padding = new Thickness(0, 5, 0, 0);
            }


            var lbl = new Label()
            {
                Text = lblText,
                TextColor = (isCompleted == true) ? (Color)Application.Current.Resources["PinkColor"] : Color.White,
                FontFamily = "Bariol",
                FontAttributes = FontAttributes.Bold,
                FontSize = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                InputTransparent = true,
            };
            lblImg.Content = lbl;
            lblImg.InputTransparent = true;

            AbsoluteLayout.SetLayoutFlags(lblImg, AbsoluteLayoutFlags.None);
            AbsoluteLayout.SetLayoutBounds(lblImg, new Rectangle(xLayout, yLayout, circleWH, circleWH));

            this.rootLayout.Children.Add(lblImg);

            // A locked marker gets no button or change handler, so it keeps its locked look even
            // if its item later unlocks.
            if (questItem != null && questItem.IsUnlocked)
            {
                TaggedButton btn = new TaggedButton();
                btn.Clicked += Button_Clicked;
                btn.Tag = questItem;
                AbsoluteLayout.SetLayoutFlags(btn, AbsoluteLayoutFlags.None);
                AbsoluteLayout.SetLayoutBounds(btn, new Rectangle(xLayout, yLayout, circleWH, circleWH));

                this.rootLayout.Children.Add(btn);
                // The item keeps a reference to this view through this handler until Clear removes
                // it.
                questItem.PropertyChanged += QuestItem_PropertyChanged;
                dicImages.Add(questItem, new TupleControls { Img = img, Lbl = lbl });
            }


        }

        private void QuestItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored.
            if (e.PropertyName == nameof(SurveyDetailResModel.IsCompleted))
                UpdateImageIcon(sender as SurveyDetailResModel);
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            TaggedButton btn = sender as TaggedButton;
            // Tag holds the item assigned when the button was created in AddCircle.
            OnPathItemSelected?.Invoke(this, new QuestSelectedArg { SeletedItem = btn.Tag as SurveyDetailResModel });
        }





        /// <summary>
        /// Callback when a questionnaire status changed.
        /// </summary>
        private void UpdateImageIcon(SurveyDetailResModel changedItem)
        {
            // The icon only moves to the completed look; if IsCompleted goes back to false, the
            // marker stays unchanged.
            if (dicImages.ContainsKey(changedItem))
            {
                var controlTuple = dicImages[changedItem];
                Image img = controlTuple.Img;
                Label lbl = controlTuple.Lbl;
                if (changedItem.IsCompleted)
                {
                    img.Source = "completedQuest.png";
                    lbl.TextColor = (Color)Application.Current.Resources["PinkColor"];
                }
            }
        }


        /// <summary>
        /// Only the handlers are removed; the dictionary and the placed controls stay as they are.
        /// </summary>
        public void Clear()
        {
            foreach (var item in dicImages.Keys)
            {
                item.PropertyChanged -= QuestItem_PropertyChanged;
            }
        }



        /// <summary>
        /// Raised for each tap on an unlocked marker's button.
        /// </summary>
        public event EventHandler<QuestSelectedArg> OnPathItemSelected;
    }


    public class QuestSelectedArg : EventArgs {
        public SurveyDetailResModel SeletedItem { get; set; }
    }

    public class TupleControls {
        public Image Img { get; set; }
        public Label Lbl { get; set; }
    }

}
