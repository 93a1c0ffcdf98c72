/*
 * Builds a grid of selectable answers from a List<AnswerResModel>: each answer gets a row with a
 * transparent button across both columns, a state image in column 0 and its text in column 1. A
 * tap on a row's button toggles the answer's IsSelected flag and swaps its image; in single-select
 * mode it first clears every other selected answer. When QuestionObject has an other option, two
 * extra rows hold a character counter and a text entry. These show only while the answer whose
 * text equals AppResources.Other is selected, and typed text goes into
 * QuestionObject.UserSpecifiedResponse. IsMultiSelect and QuestionObject must be set before
 * ItemsSource, because only a new non-null ItemsSource rebuilds the rows.
 */
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Resources;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class RadioCheckSelectionControl : Grid
    {       
        /// <summary>
        /// These are created only when a rebuild finds an other option, and SetEntryVisibility
        /// checks HasOtherOption before touching them.
        /// </summary>
        private Label entrylbl;
        private Entry entry;

        #region Public Properties

        /// <summary>
        /// Read on each image change and tap, but changing it neither rebuilds nor repaints
        /// existing rows.
        /// </summary>
        private bool isMultiSelect;
        public bool IsMultiSelect
        {
            get => isMultiSelect;
            set
            {
                if (isMultiSelect == value)
                    return;
                isMultiSelect = value;
                OnPropertyChanged("IsMultiSelect");
            }
        }

        /// <summary>
        /// Also raises a change for HasOtherOption, which derives from it; the rows are not rebuilt
        /// until ItemsSource changes.
        /// </summary>
        private WithOtherSelection questionObject;
        public WithOtherSelection QuestionObject
        {
            get => questionObject;
            set
            {
                if (Equals(questionObject,value))
                    return;
                questionObject = value;
                OnPropertyChanged("HasOtherOption");
                OnPropertyChanged("QuestionObject");
            }
        }

        /// <summary>
        /// False while QuestionObject is null.
        /// </summary>
        private bool HasOtherOption
        {
            get
            {
                return QuestionObject != null ? QuestionObject.HasOtherOption : false;
            }
        }

        /// <summary>
        /// A change runs the static callback, which rebuilds the grid; a null value leaves the
        /// existing rows in place.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            nameof(ItemsSource), typeof(IList), typeof(RadioCheckSelectionControl),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: OnItemsSourceChanged);

        public IList ItemsSource
        {
            get
            {
                return (IList)GetValue(ItemsSourceProperty);
            }
            set
            {
                if (Equals(ItemsSource, value))
                    return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged("ItemsSource");
            }
        }
        #endregion

        public RadioCheckSelectionControl()
        {
            // Phones get tighter row spacing and keep the default column spacing.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                RowSpacing = 5;               
            }
            else
            {
                RowSpacing = 20;                
                ColumnSpacing = 10;
            }
        }

        private static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var ctrl = bindable as RadioCheckSelectionControl;
            if (newValue != null)
            {
                ctrl.OnItemsSourceChanged(newValue);
            }                           
        }
        private void OnItemsSourceChanged(object val)
        {
            // The value is read as a List<AnswerResModel> and the rows are rebuilt from scratch,
            // so earlier buttons, images and entry are dropped.
            var viewModels = val as List<AnswerResModel>;
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var i = 0;
            // Answer i fills row i, so three answers use rows 0 to 2.
            foreach (var item in viewModels)
            {
                this.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // The button lies under the image and label, which are input-transparent, so a tap
                // anywhere on the row reaches it.
                var btn = new TaggedButton() { BackgroundColor = Color.Transparent };
                Grid.SetRow(btn, i);
                Grid.SetColumnSpan(btn, 2);
                btn.Index = i;
                btn.Clicked += Button_Clicked;

                var image = new Image
                {
                    InputTransparent = true,
                    WidthRequest = 30,                         
                    HeightRequest = 30,
                    VerticalOptions = LayoutOptions.Center
                };               
                SetSelectionStateImage(image, false);
                Grid.SetRow(image, i);

                var lbl = new Label
                {
                    InputTransparent = true,                    
                    Text = item.Text,                    
                    LineBreakMode = LineBreakMode.WordWrap,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)Application.Current.Resources["AppFontColor"]
                };
                Grid.SetRow(lbl, i);
                Grid.SetColumn(lbl, 1);
                // The button carries its image in Tag and its answer in BindingContext, so
                // ChangeVisualState can find both from the button alone.
                btn.Tag = image;
                btn.BindingContext = item;                
                Children.Add(btn);
                Children.Add(image);
                Children.Add(lbl);
                i++;
            }

            // After the loop, i equals the answer count. With three answers, the counter goes in
            // row 3, column 1, and the entry in row 4 across both columns.
            if (HasOtherOption)
            {
                this.RowDefinitions.Add(new RowDefinition() { Height = 22 });
                this.RowDefinitions.Add(new RowDefinition() { Height = 35 });
                // The counter starts at zero over the maximum length and stays invisible, like the
                // entry, until the other answer is selected.
                entrylbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["AppFontColor"],
                    FontFamily = "Bariol",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center,
                    Text = $"0/{QuestionObject.MaxResponseLength}",
                    Opacity = 0
                };
                Grid.SetRow(entrylbl, i);
                Grid.SetColumn(entrylbl, 1);
                Children.Add(entrylbl);
                entry = new Entry()
                {
                    MaxLength= QuestionObject.MaxResponseLength,
                    WidthRequest = 200,
                    TextColor = (Color)Application.Current.Resources["AppFontColor"],
                    FontFamily = "Bariol"
                };
                entry.TextChanged += Entry_TextChanged;
                entry.Opacity = 0;
                Grid.SetRow(entry, i + 1);
                Grid.SetColumnSpan(entry, 2);
                Children.Add(entry);
            }

            // Preselection runs only after every button exists. In single-select mode, selecting
            // the first preselected answer clears the others first, so only that one stays
            // selected. The answer is unmarked first, so the tap selects it in multi-select too.
            foreach (var ans in viewModels)
            {
                if (ans.IsSelected)
                {
                    TaggedButton btn = Children.OfType<TaggedButton>().FirstOrDefault(b => b.BindingContext == ans);
                    ans.IsSelected = false;
                    ChangeVisualState(btn);
                }
            }
        }

        /// <summary>
        /// Each tap goes through the same selection logic that preselection uses.
        /// </summary>
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            TaggedButton btn = sender as TaggedButton;
            ChangeVisualState(btn);
        }

        private void ChangeVisualState(TaggedButton btn)
        {
            var image = btn.Tag as Image;
            var ans = (btn.BindingContext as AnswerResModel);
            // Every other answer in ItemsSource, compared by reference.
            var prev = (from AnswerResModel i in ItemsSource
                        where i != ans
                        select i).ToList();
            if (IsMultiSelect)
            {
                // Multi-select flips only the tapped answer; the others keep their state.
                if (ans.IsSelected)
                {
                    ans.IsSelected = false;
                    SetSelectionStateImage(image, false);
                }
                else
                {
                    ans.IsSelected = true;
                    SetSelectionStateImage(image, true);
                }
                SetEntryVisibility(ans);
            }
            else
            {
                // Single-select clears each other selected answer, resets its image, and hides the
                // entry if that answer was the other one. For example, with B selected, tapping C
                // turns B's image back to radiobutton.png before C gets radioButtonSelected.png.
                foreach (var item in prev)
                {
                    if (item.IsSelected)
                    {
                        item.IsSelected = false;
                        SetEntryVisibility(item);
                        var prevbtn = Children.OfType<TaggedButton>().FirstOrDefault(b => b.BindingContext == item);
                        var previmage = prevbtn.Tag as Image;
                        SetSelectionStateImage(previmage, false);
                    }
                }
                // Tapping an already selected radio answer leaves it selected, since single-select
                // never toggles off.
                ans.IsSelected = true;
                SetSelectionStateImage(image, true);
                SetEntryVisibility(ans);
            }
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Each keystroke copies the entry text into the question. The counter shows the text
            // length over the limit, e.g. 12/50, and the Entry's MaxLength keeps the text within
            // that limit.
            QuestionObject.UserSpecifiedResponse = entry.Text;
            entrylbl.Text = $"{entry.Text.Length}/{QuestionObject.MaxResponseLength}";
        }

        public void SetSelectionStateImage(Image control, bool isSelected)
        {            
            // The image pair depends on the mode at call time: check mark or empty box for
            // multi-select, filled or empty radio for single-select.
            if (IsMultiSelect)
            {
                if (isSelected)
                {
                    control.Source = "checkMark.png";
                }
                else
                {
                    control.Source = "uncheckedState.png";
                }
            }
            else
            {
                if (isSelected)
                {
                    control.Source = "radioButtonSelected.png";
                }
                else
                {
                    control.Source = "radiobutton.png";
                }
            }        
        }

        private void SetEntryVisibility(AnswerResModel ans)
        {           
            // Only the answer whose text equals AppResources.Other drives the entry; any other
            // answer leaves it unchanged.
            if (HasOtherOption && ans.Text == AppResources.Other)
            {
                if (ans.IsSelected)
                {                    
                    // Visibility is toggled through opacity, so the two fixed-height rows stay
                    // reserved in the layout either way.
                    entry.Opacity = 1;                    
                    entrylbl.Opacity = 1;
                }
                else
                {                    
                    entry.Opacity = 0;
                    entrylbl.Opacity = 0;
                }
            }
        }

        /// <summary>
        /// Has an empty body, so calling it has no effect.
        /// </summary>
        public void OnViewDisappear()
        {
        }
    }
}
