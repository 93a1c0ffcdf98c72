/*
 * Drives a circular progress display with a caption label (lbl), a score label (lblScore) and a
 * ring (circleProgress), all created from XAML; most properties forward to one of them. Changing
 * IndicatorValue fires a bindable callback. A positive value waits briefly, then counts the score
 * text and ring up from 1 over three seconds. Zero or less stops any count and shows the value at
 * once. Maximum scales the ring percentage, and UnitString is appended to every score text.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Controls
{
    public partial class CircleProgress2 : Xamarin.Forms.ContentView
    {
        #region Properties
        /// <summary>
        /// The default of -1 means a first assignment of 0 or any positive value is still a change,
        /// so it reaches OnIndicatorValueChanged.
        /// </summary>
        public static readonly BindableProperty IndicatorValueProperty = BindableProperty.Create(nameof(IndicatorValue),
                                                                        typeof(int),
                                                                        typeof(CircleProgress2),
                                                                        -1,
                                                                        Xamarin.Forms.BindingMode.OneWay,
                                                                        propertyChanged: OnIndicatorValueChanged);
        public int IndicatorValue
        {
            get { return (int)GetValue(IndicatorValueProperty); }
            set
            {
                if (IndicatorValue == value) return;
                SetValue(IndicatorValueProperty, value);
                OnPropertyChanged(nameof(IndicatorValue));
            }
        }
        /// <summary>
        /// Plain field, not bindable: it is read only when a percentage is computed, so a new
        /// Maximum affects later ticks and values, not a ring already drawn.
        /// </summary>
        private int _maximum;
        public int Maximum
        {
            get { return _maximum; }
            set
            {
                if (_maximum == value) return;
                _maximum = value;
                OnPropertyChanged(nameof(Maximum));
            }
        }

        private string _unitString;

        public string UnitString
        {
            get { return _unitString; }
            set
            {
                if (string.Equals(_unitString, value, StringComparison.Ordinal))
                    return;
                var previous = _unitString;
                var current = value;
                // Swaps the unit inside the text already shown, e.g. "40 pts" with previous " pts"
                // and new "P" becomes "40P". With no previous unit nothing is replaced, and the
                // new unit appears from the next score update.
                if(!string.IsNullOrEmpty(previous) && previous != current)
                    lblScore.Text = lblScore.Text.Replace(previous, current);
                _unitString = current;
                OnPropertyChanged(nameof(UnitString));
            }
        }
        public string LabelText
        {
            get { return lbl.Text; }
            set
            {
                if (string.Equals(LabelText, value, StringComparison.Ordinal))
                    return;
                lbl.Text = value;
                OnPropertyChanged(nameof(LabelText));
            }
        }
        /// <summary>
        /// Returns the caption's size, which is the value that was set.
        /// </summary>
        public double FontSize
        {
            get { return lbl.FontSize; }
            set
            {
                if (FontSize == value) return;
                // The score label is kept at 1.3 times the caption size, e.g. 20 gives 26.
                lblScore.FontSize = value * 1.3;
                lbl.FontSize = value;
                OnPropertyChanged(nameof(FontSize));
            }
        }
        public Color TextColor
        {
            get { return lbl.TextColor; }
            set
            {
                if (TextColor == value) return;
                lbl.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
        public Color PointsTextColor
        {
            get { return lblScore.TextColor; }
            set
            {
                if (PointsTextColor == value) return;
                lblScore.TextColor = value;
                OnPropertyChanged(nameof(PointsTextColor));
            }
        }
        public Color ProgressBkgColor
        {
            get { return circleProgress.Color; }
            set
            {
                if (ProgressBkgColor == value) return;
                circleProgress.Color = value;
                OnPropertyChanged(nameof(ProgressBkgColor));
            }
        }
        public Color StrokeColor
        {
            get { return circleProgress.StrokeColor; }
            set
            {
                if (StrokeColor == value) return;
                circleProgress.StrokeColor = value;
                OnPropertyChanged(nameof(StrokeColor));
            }
        }
        public Color ProgressColor
        {
            get { return circleProgress.ProgressColor; }
            set
            {
                if (ProgressColor == value) return;
                circleProgress.ProgressColor = value;
                OnPropertyChanged(nameof(ProgressColor));
            }
        }
        public int IndicatorStrokeWidth
        {
            get { return circleProgress.IndicatorStrokeWidth; }
            set
            {
                if (IndicatorStrokeWidth == value) return;
                circleProgress.IndicatorStrokeWidth = value;
                OnPropertyChanged(nameof(IndicatorStrokeWidth));
            }
        }
        public int StrokeWidth
        {
            get { return circleProgress.StrokeWidth; }
            set
            {
                if (StrokeWidth == value) return;
                circleProgress.StrokeWidth = value;
                OnPropertyChanged(nameof(StrokeWidth));
            }
        }
        #endregion

        #region Constructor
        public CircleProgress2()
        {
            // Must run first because it creates lbl, lblScore and circleProgress, which the line
            // below and every forwarding property use.
            InitializeComponent();
            lbl.Text = welmeVo.Resources.AppResources.PointsCollected;
        }
        #endregion

        #region Methods
        static void OnIndicatorValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CircleProgress2).SetIndicatorValue((int)newValue);
        }
        /// <summary>
        /// Being async void, the property setter does not wait here; each change starts its own
        /// call.
        /// </summary>
        private async void SetIndicatorValue(int val)
        {
            if (val > 0)
            {
                // The short wait lets the screen appear before counting starts; a value set
                // meanwhile takes over.
                await Task.Delay(400);
                // E.g. 50 then 70 set within 400 ms: the call for 50 sees 70 after waiting and
                // returns, and the call for 70 animates.
                if (IndicatorValue != val)
                    return;
                // Animates a double from 1 to val over 3000 ms under the name "indicator"; each
                // tick truncates it for the text and scales it for the ring. E.g. val 80 with
                // Maximum 160 at the midpoint: v is about 40.5, text "40" plus unit, ring 25.3
                // percent.
                new Animation(v =>
                {
                    lblScore.Text = ((int)v).ToString() + UnitString;
                    circleProgress.IndicatorPercentage = GetIndicatorPercentage((float)v);
                }, 1, val).Commit(this, "indicator", length: 3000, easing: Easing.Linear);
            }
            else
            {
                // Stopping the named count keeps a later tick from overwriting this reset; e.g. 0
                // shows "0" plus unit and an empty ring.
                this.AbortAnimation("indicator");
                lblScore.Text = val + UnitString;
                circleProgress.IndicatorPercentage = 0;
            }
        }
        /// <summary>
        /// Percent of Maximum, e.g. 50 of 200 gives 25; when Maximum is 0 or negative the raw value
        /// is used, so 50 stays 50.
        /// </summary>
        private float GetIndicatorPercentage(float v)
        {
            return (Maximum > 0 ? v * 100 / Maximum : v);
        }
        #endregion
    }
}
