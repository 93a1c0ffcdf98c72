/*
 * Lays out a list of answers as a three-column grid of tappable pictures with captions, and keeps
 * each answer's IsSelected flag in step with what is shown. Assigning ItemsSource rebuilds every
 * row and child: an answer with a picture gets a transparent button under its picture, and its
 * text goes in a caption row below. A tap goes from Button_Clicked to ChangeVisualState, which
 * updates IsSelected on the answer models, swaps each affected picture between its normal and
 * selected source, and shows or hides a free-text entry for the "other" answer. That entry and its
 * counter label are built only if QuestionObject reports an other option at rebuild time, so
 * QuestionObject has to be set before ItemsSource for them to exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using FFImageLoading.Forms;
using welmeVo.Models.JsonModels.Responses;
using welmeVo.Resources;

namespace welmeVo.Controls
{

    public class ImageListControl : Grid
    {
        /// <summary>
        /// Extra height added to every picture row: 20 on tablet, otherwise 0.
        /// </summary>
        int ImageTopMargin;
        int ImageWidthHeight = 85;
        /// <summary>
        /// Width of each of the three columns and the base height of each picture row.
        /// </summary>
        int ImageColumnRowHeight = 90;
       /// <summary>
       /// When false, selecting one answer clears every other selected answer.
       /// </summary>
       bool isMultiSelect;
        WithOtherSelection questionObject;

        /// <summary>
        /// Created only during a rebuild when HasOtherOption is true; otherwise these stay null.
        /// </summary>
        Label entrylbl;
        Entry entry;

        public ImageListControl()
        {
            // Spacing depends on the device idiom; on other idioms the Grid defaults are kept.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                ColumnSpacing = 10;
                RowSpacing = 5;
            }
            else if (Device.Idiom == TargetIdiom.Tablet)
            {
                RowSpacing = 0;
                ColumnSpacing = 20;
                ImageTopMargin = 20;
            }
        }


        /// <summary>
        /// The change callback is what rebuilds the layout.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IList), typeof(ImageListControl), null, BindingMode.OneWay, null, new BindableProperty.BindingPropertyChangedDelegate(OnItemsSourceChanged), null, null, null);

               public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set
            {
                // An equal value returns early, so reassigning the same list instance after
                // changing its contents does not rebuild the grid.
                if (object.Equals(this.ItemsSource, value))
                {
                    return;
                }
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsMultiSelect
        {
            get { return isMultiSelect; }
            set
            {
                if (isMultiSelect == value)
                    return;
                isMultiSelect = value;
                OnPropertyChanged();
            }
        }


        public WithOtherSelection QuestionObject
        {
            get
            { return questionObject; }
            set
            {
                if (object.Equals(this.questionObject, value))
                    return;
                questionObject = value;
                // HasOtherOption is derived from QuestionObject, so its change is raised too.
                // Changing QuestionObject does not rebuild the grid by itself.
                OnPropertyChanged(nameof(HasOtherOption));
                OnPropertyChanged();
            }
        }

        bool HasOtherOption
        {
            get { return QuestionObject != null && QuestionObject.HasOtherOption; }
        }

        /// <summary>
        /// A null value is ignored, so the previous children stay on screen.
        /// </summary>
        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as ImageListControl;
            if (newValue != null)
                control.OnItemsSourceChanged(newValue);
        }

        void OnItemsSourceChanged(object val)
        {

            // The value is read as a List<AnswerResModel>, and the steps below rely on that type.
            var list = val as List<AnswerResModel>;
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            // Three fixed 90-unit columns, then the first pair of rows: a picture row of 90 plus
            // the top margin and an auto-sized caption row.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ImageColumnRowHeight, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ImageColumnRowHeight, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(ImageColumnRowHeight, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(ImageColumnRowHeight + ImageTopMargin, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            int row = 0;
            int col = 0;
            int colSpan = 1;
            // A single answer goes in the middle column (col 1). With exactly two answers, each
            // answer spans two columns starting from its own column.
            bool isOne = list.Count == 1;
            bool isTwo = list.Count == 2;
            if (isOne)
                col = 1;
            else if (isTwo)
                colSpan = 2;

            foreach (var ans in list)
            {
                // An answer with neither text nor picture gets no cell and does not advance the
                // column.
                if (ans.Text != null || ans.ImageNormal != null)
                {
                    // Sets a shared static size each time a shown answer is placed.
                    Constants.ImageListIconSize = 120;
                    if (ans.ImageNormal != null)
                    {

                        var image = new CachedImage();

                        // ChangeVisualState later reads the picture from Tag and the answer from
                        // BindingContext.
                        var Btn = new TaggedButton
                        {
                            WidthRequest = ImageColumnRowHeight,
                            HorizontalOptions = LayoutOptions.Center,
                            Tag = image,
                            BackgroundColor = Color.Transparent,
                            Index = list.IndexOf(ans),
                        };
                        Btn.Clicked += Button_Clicked;
                        Btn.BindingContext = ans;
                        Children.Add(Btn, col, row);
                        // The button spans both the picture row and the caption row, so a tap on
                        // either reaches it.
                        Grid.SetRowSpan(Btn, 2);
                        Grid.SetColumn(Btn, col);
                        Grid.SetColumnSpan(Btn, colSpan);
                        // The picture ignores input so that taps fall through to the button
                        // beneath it.
                        image.InputTransparent = true;
                        image.WidthRequest = image.HeightRequest =ImageWidthHeight;
                        image.Source = ans.ImageNormal;
                        image.Aspect = Aspect.Fill;
                        image.VerticalOptions = LayoutOptions.End;
                        image.HorizontalOptions = LayoutOptions.Center;

                        Children.Add(image, col, row);
                        Grid.SetColumn(image, col);
                        Grid.SetColumnSpan(image, colSpan);

                    }
                    if (ans.Text != null)
                    {
                        var txtLbl = new Label
                        {
                            WidthRequest = ImageColumnRowHeight,
                            InputTransparent = true,
                        };
                        // Longer text is cut to its first 42 characters; for example, a
                        // 50-character answer shows only characters 1 to 42.
                        if (ans.Text.Length > 42)
                        {
                            txtLbl.Text = new string(ans.Text.ToCharArray().Take(42).ToArray());
                        }
                        else
                        {
                            txtLbl.Text = ans.Text;
                        }
                        if (Device.Idiom == TargetIdiom.Phone)
                        {
                            txtLbl.FontSize = 12;
                        }
                        else if (Device.Idiom == TargetIdiom.Tablet)
                        {
                            if (Device.RuntimePlatform == "Android")
                                txtLbl.FontSize = 16;
                            else
                                txtLbl.FontSize = 19;
                        }
                        txtLbl.LineBreakMode = LineBreakMode.CharacterWrap;
                        txtLbl.VerticalOptions = LayoutOptions.Start;
                        txtLbl.VerticalTextAlignment = TextAlignment.Center;
                        txtLbl.HorizontalOptions = LayoutOptions.Center;
                        txtLbl.HorizontalTextAlignment = TextAlignment.Center;
                        txtLbl.TextColor = (Color)Application.Current.Resources["AppFontColor"];
                        // The caption sits in the auto row below the picture and is
                        // input-transparent, so a tap on it reaches the button.
                        Children.Add(txtLbl, col, row + 1);
                        Grid.SetRow(txtLbl, row + 1);
                        Grid.SetColumn(txtLbl, col);
                        Grid.SetColumnSpan(txtLbl, colSpan);
                    }

                    // After the third column the layout wraps. The row index steps by 2 because
                    // each answer uses a picture row and a caption row, and a new pair of rows is
                    // added.
                    col++;
                    if (col == 3)
                    {
                        col = 0;
                        row += 2;
                        RowDefinitions.Add(new RowDefinition { Height = new GridLength(ImageColumnRowHeight + ImageTopMargin, GridUnitType.Absolute) });
                        RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        // diff counts the answers left for the new row. With 7 answers, the first
                        // wrap gives ri=1 and diff=4, so colSpan is unchanged; the second gives
                        // ri=2 and diff=1, so colSpan becomes 3. With 5 answers, diff=2 and
                        // colSpan becomes 2. diff uses list.Count, which includes skipped answers.
                        var ri = row / 2;
                        var diff = list.Count - 3 * ri;
                        var one = diff == 1;
                        var two = diff == 2;
                        if (one)
                            colSpan = 3;
                        else if (two)
                            colSpan = 2;

                    }
                }
            }
            if (HasOtherOption)
            {
                // The other-option rows go after all answer rows; the row count gives the index of
                // the first new row.
                row = RowDefinitions.Count;
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    // Row heights for the counter and the entry are smaller on phone than on other
                    // idioms.
                    RowDefinitions.Add(new RowDefinition { Height = 22 });
                    RowDefinitions.Add(new RowDefinition { Height = 35 });
                }
                else
                {
                    RowDefinitions.Add(new RowDefinition { Height = 30 });
                    RowDefinitions.Add(new RowDefinition { Height = 50 });
                }

                entrylbl = new Label
                {
                    TextColor = (Color)Application.Current.Resources["AppFontColor"],
                    FontFamily = "Bariol",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };

                // The counter shows typed/max characters and starts at 0, in the right-hand
                // column.
                entrylbl.Text = $"0/{QuestionObject.MaxResponseLength}";
                // Both the counter and the entry start at opacity 0, with their rows already
                // reserved; SetEntryVisibility raises the opacity.
                entrylbl.Opacity = 0;
                Grid.SetRow(entrylbl, row);
                Grid.SetColumn(entrylbl, 2);
                Children.Add(entrylbl);

                entry = new Entry
                {
                    MaxLength = QuestionObject.MaxResponseLength,
                    HorizontalOptions = LayoutOptions.Fill,
                    TextColor = (Color)Application.Current.Resources["AppFontColor"],
                    FontFamily = "Bariol"
                };
                entry.TextChanged += Entry_TextChanged;

                entry.Opacity = 0;
                Grid.SetRow(entry, row + 1);
                // The entry spans all three columns, in the row below the counter.
                Grid.SetColumnSpan(entry, 3);
                Children.Add(entry);
                
            }
            // Runs the tap path for each answer already marked selected, so the picture and the
            // other-entry match the model. This must come after the entry is created, because
            // SetEntryVisibility uses it. The answer is unmarked first, so the tap selects it in
            // multi-select too; an answer without a picture has no button and is left as it is.
            foreach (var ans in list)
            {
                if (ans.IsSelected)
                {
                    var btn = Children.OfType<TaggedButton>().FirstOrDefault(b => b.BindingContext == ans);
                    if (btn == null)
                        continue;
                    ans.IsSelected = false;
                    ChangeVisualState(btn);
                }
            }
        }

    

        void Button_Clicked(object sender, EventArgs e)
        {
            var btn = sender as TaggedButton;
            ChangeVisualState(btn);
        }

        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every change is copied to QuestionObject. For example, 5 characters with a maximum
            // of 100 shows "5/100".
            QuestionObject.UserSpecifiedResponse = entry.Text;
            entrylbl.Text = $"{ entry.Text.Length}/{QuestionObject.MaxResponseLength}";
         }

        /// <summary>
        /// In multi-select a tap toggles the answer. In single-select a tap first clears every
        /// other selected answer and then selects this one, so tapping the answer that is already
        /// selected keeps it selected.
        /// </summary>
        void ChangeVisualState(TaggedButton btn)
        {
            var control = btn.Tag as CachedImage;
            var ans = btn.BindingContext as AnswerResModel;

            // Every answer except the tapped one, used to clear earlier selections in
            // single-select mode.
            var concat = ItemsSource.Cast<AnswerResModel>().Where(i => i != ans).ToList();

            if (IsMultiSelect)
            {
                if (ans.IsSelected)
                {
                    ans.IsSelected = false;

                }
                else
                {
                    ans.IsSelected = true;
                }

                SetSelectionStateImage(control, ans);
                SetEntryVisibility(ans);
                return;
            }
            // Reached only in single-select mode, because the multi-select branch returns.
            if (IsMultiSelect == false)
            {
                foreach (var item in concat)
                {
                    if (item.IsSelected)
                    {
                        // An answer without a picture has no button, so no picture to change.
                        var control2 = Children.OfType<TaggedButton>().FirstOrDefault(b => b.BindingContext == item)?.Tag as CachedImage;
                        item.IsSelected = false;
                        if (control2 != null)
                            SetSelectionStateImage(control2, item);
                        SetEntryVisibility(item);
                    }
                }
            }
            // The tapped answer is selected last, after the others are cleared.
            ans.IsSelected = true;
            SetSelectionStateImage(control, ans);
            SetEntryVisibility(ans);
        }

        /// <summary>
        /// Shows the selected picture when the answer is selected, otherwise the normal one.
        /// </summary>
        public void SetSelectionStateImage(CachedImage control, AnswerResModel item)
        {
            if (item.IsSelected)
            {
                control.Source = item.ImageSelected;
            }
            else
            {
                control.Source = item.ImageNormal;
            }

        }

        /// <summary>
        /// Only the answer whose text exactly equals AppResources.Other affects the entry; every
        /// other answer leaves it unchanged.
        /// </summary>
        void SetEntryVisibility(AnswerResModel ans)
        {
            if (HasOtherOption)
            {
                if (ans.Text == AppResources.Other)
                {
                    if (ans.IsSelected)
                    {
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
        }

        public void OnViewDisappear()
        {
        }
    }
}
