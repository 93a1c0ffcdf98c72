using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace welmeVo
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Binds targetProperty to path on the binding context and returns the view, so it can be
        /// used inside an object initializer.
        /// </summary>
        public static TBindable Bind<TBindable>(this TBindable bindable, BindableProperty targetProperty, string path = ".", BindingMode mode = BindingMode.Default, IValueConverter converter = null) where TBindable : BindableObject
        {
            bindable.SetBinding(targetProperty, new Binding(path, mode, converter));
            return bindable;
        }

        /// <summary>
        /// Animates from one color to another over length ms, handing each step to callback;
        /// completes with true when the animation was cancelled.
        /// </summary>
        public static Task<bool> ColorTo(this VisualElement self, Color fromColor, Color toColor, Action<Color> callback, uint length = 250, Easing easing = null)
        {
            Func<double, Color> transform = t => Color.FromRgba(
                fromColor.R + t * (toColor.R - fromColor.R),
                fromColor.G + t * (toColor.G - fromColor.G),
                fromColor.B + t * (toColor.B - fromColor.B),
                fromColor.A + t * (toColor.A - fromColor.A));
            var done = new TaskCompletionSource<bool>();
            self.Animate(nameof(ColorTo), transform, callback, 16, length, easing ?? Easing.Linear, (v, cancelled) => done.TrySetResult(cancelled));
            return done.Task;
        }
    }
}
