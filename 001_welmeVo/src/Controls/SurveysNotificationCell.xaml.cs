/*
 * Builds a list row in code that marks an item with a star image inside a pink rounded border. The
 * outer Grid stacks two children in the same cell: a bordered box shape behind, and an inner
 * two-column Grid holding the image and the label on top. The whole row is visible only while the
 * bound item's HasUnhandledNotifications is true. The label's formatted text comes from Name
 * through a converter looked up in application resources.
 */
using Xamarin.Forms;
using XFShapeView;

namespace welmeVo.Controls
{
    public class SurveysNotificationCell : ViewCell
    {
        public SurveysNotificationCell()
        {
            View = new Grid
            {
                Children =
                {
                    new ShapeView
                    {
                        // With the inner grid's margin of 10, the 60-wide image column spans 10 to
                        // 70, so a border starting at 35 runs behind the middle of the star.
                        Margin = new Thickness (35,0,0,0),
                        BorderColor = (Color) Application.Current.Resources["PinkColor"],
                        Color = Color.Transparent,
                        ShapeType = ShapeType.Box,
                        CornerRadius = 15,
                        BorderWidth = 3
                    },

                    new Grid
                    {
                        Margin = 10,
                        ColumnSpacing = 0,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition {Width = new GridLength(60) },
                            new ColumnDefinition { }
                        },
                        Children =
                        {
                            new Image
                            {
                                // Added without row or column arguments, the image goes to column
                                // 0. InputTransparent lets taps pass through it.
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                WidthRequest = 60,
                                HeightRequest = 60,
                                InputTransparent = true,
                                Source = ImageSource.FromFile("surStar.png")
                            },

                            {
                                new Label
                                {
                                    // The trailing 1, 0 arguments put the label in column 1, row
                                    // 0, where it fills the width left after the fixed image
                                    // column.
                                    Margin = new Thickness(3,0,10,0),
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    InputTransparent = true,
                                    LineBreakMode = LineBreakMode.WordWrap,
                                    TextColor = (Color) Application.Current.Resources["AppFontColor"],
                                    HorizontalTextAlignment = TextAlignment.Center,
                                }.Bind(Label.FormattedTextProperty, "Name", converter: (IValueConverter)Application.Current.Resources["NotificationSurveyNameFormattedConverter"]),
                                1, 0
                            }
                        }
                    }
                }
            }.Bind(VisualElement.IsVisibleProperty, "HasUnhandledNotifications");
        }

    }
}
