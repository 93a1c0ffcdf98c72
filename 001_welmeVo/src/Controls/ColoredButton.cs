using Xamarin.Forms;

namespace welmeVo.Controls
{
    /// <summary>
    /// Button filled with Color; while disabled the fill is shown half transparent.
    /// </summary>
    public class ColoredButton : ButtonBase
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ColoredButton), Color.Default, propertyChanged: (b, o, n) => ((ColoredButton)b).UpdateColor());

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        /// <summary>
        /// Changing IsEnabled does not run Color's propertyChanged callback, so the fill is
        /// recomputed here as well.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsEnabledProperty.PropertyName)
                UpdateColor();
        }

        /// <summary>
        /// Halves the alpha: an opaque Color (alpha 1) is drawn at alpha 0.5 while disabled.
        /// </summary>
        void UpdateColor() => BackgroundColor = IsEnabled ? Color : Color.MultiplyAlpha(0.5);
    }
}
