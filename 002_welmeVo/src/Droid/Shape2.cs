using System;
using Android.Content;
using Android.Graphics;
using welmeVo.Controls;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(ShapeView2), typeof(welmeVo.Droid.CircleShapeRenderer2))]
namespace welmeVo.Droid
{
    /// <summary>
    /// Native progress ring of a ShapeView2: the filled circle in Color, the track in StrokeColor and,
    /// from the top clockwise, the arc of IndicatorPercentage (0-100) in ProgressColor. Sizes are in
    /// Forms units and scaled by the screen density.
    /// </summary>
    public class Shape2 : View
    {
        private readonly float density;

        public ShapeView2 ShapeView { get; set; }

        public Shape2(float density, Context context) : base(context)
        {
            this.density = density;
        }

        public void DrawCircleProgress()
        {
            Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (ShapeView == null)
                return;

            float stroke = ShapeView.StrokeWidth * density;
            float indicator = ShapeView.IndicatorStrokeWidth * density;
            // The widest line stays inside the view, inside the padding.
            float inset = (float)ShapeView.Padding.Left * density + Math.Max(stroke, indicator) / 2;
            var oval = new RectF(inset, inset, Width - inset, Height - inset);

            canvas.DrawArc(oval, 0, 360, true, new Paint { Color = ShapeView.Color.ToAndroid(), Style = PaintStyle.Fill, AntiAlias = true });
            canvas.DrawArc(oval, 0, 360, false, new Paint { Color = ShapeView.StrokeColor.ToAndroid(), Style = PaintStyle.Stroke, StrokeWidth = stroke, AntiAlias = true });
            float sweep = 360f * Math.Max(0, Math.Min(100, ShapeView.IndicatorPercentage)) / 100f;
            canvas.DrawArc(oval, -90, sweep, false, new Paint { Color = ShapeView.ProgressColor.ToAndroid(), Style = PaintStyle.Stroke, StrokeWidth = indicator, AntiAlias = true });
        }
    }
}
