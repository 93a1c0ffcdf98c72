/*
 * Declares a view that holds radio-button state as data: a two-way bindable checked flag, text and
 * text color, plus plain Type and Tag values. It draws nothing itself. Setting Checked to a new
 * value stores it, invokes the CheckedChanged handler with that value, then raises a property
 * change. Setting any of these properties to its current value does nothing.
 */
using System;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class RadioButton : View
    {        
        /// <summary>
        /// Defaults to false and binds two-way, so changes made through Checked flow back to a
        /// bound source.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
           BindableProperty.Create<RadioButton, bool>(p => p.Checked, false,
            BindingMode.TwoWay);

        /// <summary>
        /// This is a public delegate field rather than an event, and only the Checked setter
        /// invokes it. Values written through SetValue on CheckedProperty, or by a binding, do not
        /// call it.
        /// </summary>
        public EventHandler<ChangedEventArgs> CheckedChanged;

        public bool Checked
        {
            get
            {
                return (bool)GetValue(CheckedProperty);
            }
            set
            {
                if (Checked != value)
                {
                    bool oldValue = (bool)GetValue(CheckedProperty);

                    if (oldValue != value)
                    {
                        SetValue(CheckedProperty, value);

                        if (CheckedChanged != null)
                        {
                            CheckedChanged(this, new ChangedEventArgs(value));
                        }
                    }

                    OnPropertyChanged("Checked");
                }
            }
        }

        public static readonly BindableProperty TextProperty =
         BindableProperty.Create<RadioButton, string>(p => p.Text, string.Empty,
            BindingMode.TwoWay);

        public string Text
        {
            get
            {
                // The null-conditional call returns null if a null text was stored, instead of
                // throwing.
                return GetValue(TextProperty)?.ToString();
            }
            set
            {      
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }
            
                SetValue(TextProperty, value);

                OnPropertyChanged("Text");
            }
        }

        public static readonly BindableProperty TextColorProperty =
         BindableProperty.Create<RadioButton, Color>(p => p.TextColor, Color.Black,
            BindingMode.TwoWay);

        public Color TextColor
        {
            get
            {
                return (Color)GetValue(TextColorProperty);
            }
            set
            {
                if (TextColor == value)
                {
                    return;
                }

                SetValue(TextColorProperty, value);
                OnPropertyChanged("TextColor");
            }
        }

        /// <summary>
        /// Type and Tag are plain backing fields, not bindable properties, so bindings cannot
        /// target them. They only raise a property change when set.
        /// </summary>
        private RadioCheckType type;

        public RadioCheckType Type
        {
            get => type;
            set
            {
                if (type == value)
                    return;
                type = value;
                OnPropertyChanged("Type");
            }
        }

        private object tag;
        public object Tag
        {
            get
            {
                return tag;
            }
            set
            {
                if (Equals(tag, value))
                    return;
                tag = value;
                OnPropertyChanged("Tag");
            }
        }
    }
}
