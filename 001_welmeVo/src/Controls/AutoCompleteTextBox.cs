/*
 * Extends the autocomplete box with a bindable integer MaxLength property whose setter notifies
 * only on change.
 */
using Xamarin.Forms;
using Syncfusion.SfAutoComplete.XForms;

namespace welmeVo.Controls
{ 
    public class AutoCompleteTextBox : SfAutoComplete
    {
        public int MaxLength
        {
            get => (int)GetValue(MaxLengthProperty);
            set
            {
                if (MaxLength == value)
                    return;

                SetValue(MaxLengthProperty, value);
                OnPropertyChanged(nameof(MaxLength));
            }
        }

        /// <summary>
        /// Defaults to int.MaxValue, so an unset MaxLength is the largest possible int.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty =
           BindableProperty.Create(propertyName: nameof(MaxLength),
                                          returnType: typeof(int),
                                          declaringType: typeof(AutoCompleteTextBox),
                                          defaultValue: int.MaxValue);
    }
}
