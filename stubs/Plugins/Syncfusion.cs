// Stands in for Syncfusion.SfRangeSlider.XForms and Syncfusion.SfAutoComplete.XForms: the Forms
// side of the range slider (its settings as bindable properties; the Android renderer draws it and
// reports the user's value through the non-public RaiseValueChanging) and the autocomplete base view.
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfRangeSlider.XForms
{
    public enum TickPlacement { TopLeft, BottomRight, Inline, Outside, None }
    public enum LabelPlacement { TopLeft, BottomRight }
    public enum Orientation { Horizontal, Vertical }
    public enum SnapsTo { None, StepValues, Ticks }
    public enum ValuePlacement { TopLeft, BottomRight }
    public enum ToolTipPlacement { TopLeft, BottomRight, None }

    public class Items : BindableObject
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Items));
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(Items), 0d);
        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    }

    public class ValueEventArgs : EventArgs
    {
        public double Value { get; internal set; }
        public SfRangeSlider RangeSlider { get; internal set; }
    }

    public class SfRangeSlider : View
    {
        public delegate void ValueEventHandler(object sender, ValueEventArgs e);

        /// <summary>Raised while the user drags, from the platform renderer through RaiseValueChanging.</summary>
        public event ValueEventHandler ValueChanging;

        internal void RaiseValueChanging(ValueEventArgs e) => ValueChanging?.Invoke(this, e);

        static BindableProperty P<T>(string name, T defaultValue = default) => BindableProperty.Create(name, typeof(T), typeof(SfRangeSlider), defaultValue);

        public static readonly BindableProperty MinimumProperty = P(nameof(Minimum), 0d);
        public static readonly BindableProperty MaximumProperty = P(nameof(Maximum), 100d);
        public static readonly BindableProperty ValueProperty = P(nameof(Value), 0d);
        public static readonly BindableProperty RangeStartProperty = P(nameof(RangeStart), 0d);
        public static readonly BindableProperty RangeEndProperty = P(nameof(RangeEnd), 100d);
        public static readonly BindableProperty TickFrequencyProperty = P(nameof(TickFrequency), 1d);
        public static readonly BindableProperty StepFrequencyProperty = P(nameof(StepFrequency), 1d);
        public static readonly BindableProperty ShowRangeProperty = P(nameof(ShowRange), true);
        public static readonly BindableProperty ShowValueLabelProperty = P(nameof(ShowValueLabel), true);
        public static readonly BindableProperty ShowCustomLabelProperty = P(nameof(ShowCustomLabel), false);
        public static readonly BindableProperty ToolTipPrecisionProperty = P(nameof(ToolTipPrecision), 0);
        public static readonly BindableProperty LabelColorProperty = P(nameof(LabelColor), Color.Default);
        public static readonly BindableProperty TrackColorProperty = P(nameof(TrackColor), Color.Default);
        public static readonly BindableProperty TrackSelectionColorProperty = P(nameof(TrackSelectionColor), Color.Default);
        public static readonly BindableProperty KnobColorProperty = P(nameof(KnobColor), Color.Default);
        public static readonly BindableProperty ToolTipBackgroundColorProperty = P(nameof(ToolTipBackgroundColor), Color.Default);
        public static readonly BindableProperty ToolTipTextColorProperty = P(nameof(ToolTipTextColor), Color.Default);
        public static readonly BindableProperty TickPlacementProperty = P(nameof(TickPlacement), TickPlacement.BottomRight);
        public static readonly BindableProperty LabelPlacementProperty = P(nameof(LabelPlacement), LabelPlacement.BottomRight);
        public static readonly BindableProperty OrientationProperty = P(nameof(Orientation), Orientation.Horizontal);
        public static readonly BindableProperty SnapsToProperty = P(nameof(SnapsTo), SnapsTo.None);
        public static readonly BindableProperty ValuePlacementProperty = P(nameof(ValuePlacement), ValuePlacement.BottomRight);
        public static readonly BindableProperty ToolTipPlacementProperty = P(nameof(ToolTipPlacement), ToolTipPlacement.TopLeft);
        public static readonly BindableProperty CustomLabelsProperty = BindableProperty.Create(nameof(CustomLabels), typeof(ObservableCollection<Items>), typeof(SfRangeSlider),
            defaultValueCreator: b => new ObservableCollection<Items>());

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double Value { get => (double)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double RangeStart { get => (double)GetValue(RangeStartProperty); set => SetValue(RangeStartProperty, value); }
        public double RangeEnd { get => (double)GetValue(RangeEndProperty); set => SetValue(RangeEndProperty, value); }
        public double TickFrequency { get => (double)GetValue(TickFrequencyProperty); set => SetValue(TickFrequencyProperty, value); }
        public double StepFrequency { get => (double)GetValue(StepFrequencyProperty); set => SetValue(StepFrequencyProperty, value); }
        public bool ShowRange { get => (bool)GetValue(ShowRangeProperty); set => SetValue(ShowRangeProperty, value); }
        public bool ShowValueLabel { get => (bool)GetValue(ShowValueLabelProperty); set => SetValue(ShowValueLabelProperty, value); }
        public bool ShowCustomLabel { get => (bool)GetValue(ShowCustomLabelProperty); set => SetValue(ShowCustomLabelProperty, value); }
        public int ToolTipPrecision { get => (int)GetValue(ToolTipPrecisionProperty); set => SetValue(ToolTipPrecisionProperty, value); }
        public Color LabelColor { get => (Color)GetValue(LabelColorProperty); set => SetValue(LabelColorProperty, value); }
        public Color TrackColor { get => (Color)GetValue(TrackColorProperty); set => SetValue(TrackColorProperty, value); }
        public Color TrackSelectionColor { get => (Color)GetValue(TrackSelectionColorProperty); set => SetValue(TrackSelectionColorProperty, value); }
        public Color KnobColor { get => (Color)GetValue(KnobColorProperty); set => SetValue(KnobColorProperty, value); }
        public Color ToolTipBackgroundColor { get => (Color)GetValue(ToolTipBackgroundColorProperty); set => SetValue(ToolTipBackgroundColorProperty, value); }
        public Color ToolTipTextColor { get => (Color)GetValue(ToolTipTextColorProperty); set => SetValue(ToolTipTextColorProperty, value); }
        public TickPlacement TickPlacement { get => (TickPlacement)GetValue(TickPlacementProperty); set => SetValue(TickPlacementProperty, value); }
        public LabelPlacement LabelPlacement { get => (LabelPlacement)GetValue(LabelPlacementProperty); set => SetValue(LabelPlacementProperty, value); }
        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public SnapsTo SnapsTo { get => (SnapsTo)GetValue(SnapsToProperty); set => SetValue(SnapsToProperty, value); }
        public ValuePlacement ValuePlacement { get => (ValuePlacement)GetValue(ValuePlacementProperty); set => SetValue(ValuePlacementProperty, value); }
        public ToolTipPlacement ToolTipPlacement { get => (ToolTipPlacement)GetValue(ToolTipPlacementProperty); set => SetValue(ToolTipPlacementProperty, value); }
        public ObservableCollection<Items> CustomLabels { get => (ObservableCollection<Items>)GetValue(CustomLabelsProperty); set => SetValue(CustomLabelsProperty, value); }
    }
}

namespace Syncfusion.SfAutoComplete.XForms
{
    /// <summary>Only the base of the app's AutoCompleteTextBox; no suggestion list is used.</summary>
    public class SfAutoComplete : View { }
}
