using Xamarin.Forms;

namespace welmeVo.Controls
{
    /// <summary>
    /// Progress ring drawn by the platform renderer (Android: CircleShapeRenderer2): a circle in
    /// Color with a StrokeColor track, and the arc of IndicatorPercentage (0-100) in ProgressColor.
    /// </summary>
    public class ShapeView2 : ContentView
    {
        /// <summary>
        /// Transparent by default, so only the track and the arc show unless a fill is set.
        /// </summary>
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(ShapeView2), Color.Transparent);
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(ShapeView2), Color.Default);
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(ShapeView2), Color.Default);
        /// <summary>
        /// Widths are ints, so fractional widths cannot be bound; both default to 0 until set.
        /// </summary>
        public static readonly BindableProperty IndicatorStrokeWidthProperty = BindableProperty.Create(nameof(IndicatorStrokeWidth), typeof(int), typeof(ShapeView2), 0);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(int), typeof(ShapeView2), 0);
        /// <summary>
        /// A percentage, not a fraction: 25 is a quarter of the circle. Nothing in this class
        /// clamps it to 0-100.
        /// </summary>
        public static readonly BindableProperty IndicatorPercentageProperty = BindableProperty.Create(nameof(IndicatorPercentage), typeof(float), typeof(ShapeView2), 0f);

        /// <summary>
        /// None of these properties has a propertyChanged callback; redrawing on change is left to
        /// the platform renderer.
        /// </summary>
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
        public int IndicatorStrokeWidth { get => (int)GetValue(IndicatorStrokeWidthProperty); set => SetValue(IndicatorStrokeWidthProperty, value); }
        public int StrokeWidth { get => (int)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public float IndicatorPercentage { get => (float)GetValue(IndicatorPercentageProperty); set => SetValue(IndicatorPercentageProperty, value); }
    }
}
