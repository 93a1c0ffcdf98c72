/*
 * Holds the text of one option as a two-way bindable property that defaults to an empty string;
 * the view draws nothing of its own.
 */
using System;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty =
             BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), string.Empty,
            BindingMode.TwoWay);

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                // The ordinal comparison skips equal text, so no change is raised.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }
      
                SetValue(TextProperty, value);

                OnPropertyChanged("Text");
            }
        }
    }
}
