/*
 * A borderless button with a bindable ColorOfBeneathElement that defaults to white, and a plain
 * nullable PressedColor that the constructor sets to transparent. Both setters skip equal values
 * and otherwise raise a change notification.
 */
using Xamarin.Essentials;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class TransparentButton : ButtonBase
    {

        public static readonly BindableProperty ColorOfBeneathElementProperty = BindableProperty.Create(nameof(ColorOfBeneathElement), typeof(Color), typeof(TransparentButton), Color.White);
        public Color ColorOfBeneathElement
        {
            get => (Color)GetValue(ColorOfBeneathElementProperty);
            set
            {
                if (ColorOfBeneathElement == value)
                    return;

                SetValue(ColorOfBeneathElementProperty, value);
                OnPropertyChanged(nameof(ColorOfBeneathElement));
            }
        }


        /// <summary>
        /// Nullable, so a null value is distinct from any colour and assigning null to a null value
        /// raises no notification.
        /// </summary>
        Color? _pressedColor;
        public Color? PressedColor
        {
            get => _pressedColor;
            set
            {
                if (_pressedColor == value)
                    return;

                _pressedColor = value;
                OnPropertyChanged(nameof(PressedColor));
            }
        }
        public TransparentButton()
        {

            // The border is set to zero and PressedColor to transparent before any caller can
            // change them.
            BorderWidth = 0;
            PressedColor = Color.Transparent;
            PropertyChanged += TransparentButtonPropertyChanged;
        }

        private void TransparentButtonPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BackgroundColor")
            {
                var b = BackgroundColor;
            }
        }
    }
}
