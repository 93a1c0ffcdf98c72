using System;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    /// <summary>
    /// The value callbacks of SliderView and SliderEqView and the progress callback of
    /// SurveyProgressView: each shows its value by sizing the star columns of its root grid.
    /// </summary>
    static class SliderLayout
    {
        public static double Fraction(double value, double min, double max, double whenNoRange) =>
            max > min ? Math.Max(0, Math.Min(1, (value - min) / (max - min))) : whenNoRange;

        public static GridLength Star(double value) => new GridLength(value, GridUnitType.Star);
    }

    public partial class SliderView
    {
        /// <summary>
        /// The filled column 0 grows from the left up to the knob in column 1.
        /// </summary>
        void ValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            lbl.Text = Value.ToString();
            var f = SliderLayout.Fraction(Value, Minimum, Maximum, 0);
            root.ColumnDefinitions[0].Width = SliderLayout.Star(f);
            root.ColumnDefinitions[2].Width = SliderLayout.Star(1 - f);
        }
    }

    public partial class SliderEqView
    {
        /// <summary>
        /// The knob (column 2) moves from the centre; the fill line covers column 1 (right of the
        /// centre) or column 3 (left of it), between the centre and the knob.
        /// </summary>
        void ValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            lbl.Text = Value.ToString();
            var f = SliderLayout.Fraction(Value, Minimum, Maximum, 0.5);
            var columns = root.ColumnDefinitions;
            columns[0].Width = SliderLayout.Star(Math.Min(f, 0.5));
            columns[1].Width = SliderLayout.Star(Math.Max(f - 0.5, 0));
            columns[3].Width = SliderLayout.Star(Math.Max(0.5 - f, 0));
            columns[4].Width = SliderLayout.Star(Math.Min(1 - f, 0.5));
            Grid.SetColumn(fillLine, f >= 0.5 ? 1 : 3);
        }
    }

    public partial class SurveyProgressView
    {
        /// <summary>
        /// Progress is the answered share of the survey, 0 to 1: the filled column 0 up to the
        /// marker in column 1.
        /// </summary>
        void ProgressChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var p = SliderLayout.Fraction(Progress, 0, 1, 0);
            root.ColumnDefinitions[0].Width = SliderLayout.Star(p);
            root.ColumnDefinitions[2].Width = SliderLayout.Star(1 - p);
        }
    }
}
