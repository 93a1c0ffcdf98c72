/*
 * A Xamarin.Forms view that holds a list of SegmentedControlOption children and exposes selection
 * and styling properties for them. SelectedSegment and UnselectedColor are bindable properties
 * whose bindings default to two-way, while the other colors, the font settings and the selected
 * text live in plain fields. Every setter returns early on an unchanged value and otherwise raises
 * PropertyChanged. Only a change of SelectedText raises ValueChanged, so handlers see text
 * changes, not index changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class ChangedEventArgs : EventArgs
    {
        public ChangedEventArgs(bool val)
        {
            Value=val;
        }
        public bool Value { get; set; }
    }
    /// <summary>
    /// IViewContainer requires the Children list declared below.
    /// </summary>
    public class SegmentedControl : View, IViewContainer<SegmentedControlOption>
    {
        /// <summary>
        /// The default index is 0, and TwoWay means a binding on SelectedSegment writes changes
        /// back to its source unless that binding sets its own mode.
        /// </summary>
        public static readonly BindableProperty SelectedSegmentProperty = BindableProperty.Create("SelectedSegment", typeof(int), typeof(SegmentedControl), default(int), BindingMode.TwoWay);
        /// <summary>
        /// Transparent is returned until an UnselectedColor is set or bound.
        /// </summary>
        public static readonly BindableProperty UnselectedColorProperty = BindableProperty.Create("UnselectedColor", typeof(Color), typeof(SegmentedControl), Color.Transparent, BindingMode.TwoWay);

        IList<SegmentedControlOption> children;
        string _selectedText;
        public IList<SegmentedControlOption> Children
        {
            get { return children; }
            set
            {
                // Reassigning the same list instance returns without raising a notification.
                if (Equals(children, value))
                    return;

                children = value;
                OnPropertyChanged(nameof(Children));
            }
        }

        public SegmentedControl()
        {
            // Starts with an empty list so Children is non-null until a caller assigns null.
            Children = new List<SegmentedControlOption>();
        }

        public delegate void ValueChangedEventHandler(object sender, EventArgs e);
        public event ValueChangedEventHandler ValueChanged;

        public int SelectedSegment
        {
            get { return (int)GetValue(SelectedSegmentProperty); }
            set
            {
                // Checking the current value first means assigning the same index writes nothing
                // and raises no notification.
                if (SelectedSegment == value)
                    return;

                SetValue(SelectedSegmentProperty, value);
                OnPropertyChanged(nameof(SelectedSegment));
            }
        }
        public string SelectedText
        {
            get { return _selectedText; }
            set
            {
                // Ordinal comparison means strings that differ only by case count as a change, and
                // assigning null over null does nothing.
                if (string.Equals(_selectedText, value, StringComparison.Ordinal))
                    return;

                _selectedText = value;
                OnPropertyChanged(nameof(SelectedText));
                // Raised after PropertyChanged with EventArgs.Empty, so handlers get no value in
                // the arguments and must read SelectedText from the sender; nothing fires when no
                // handler is attached.
                if (ValueChanged!=null)
                    ValueChanged(this, EventArgs.Empty);
            }
        }

        public Color UnselectedColor
        {
            get { return (Color)GetValue(UnselectedColorProperty); }
            set
            {
                if (UnselectedColor == value)
                    return;

                SetValue(UnselectedColorProperty, value);
                OnPropertyChanged(nameof(UnselectedColor));
            }
        }

        Color _strokeColor;
        public Color StrokeColor
        {
            get { return _strokeColor; }
            set
            {
                if(_strokeColor!=value)
                {
                    _strokeColor=value;
                    OnPropertyChanged(nameof(StrokeColor));
                }
            }
        }

        Color _textColor;
        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                if (_textColor != value)
                {
                    _textColor = value;
                    OnPropertyChanged(nameof(TextColor));
                }
            }
        }

        Color _selectedColor;
        public Color SelectedColor
        {
            get { return _selectedColor; }
            set
            {
                if (_selectedColor != value)
                {
                    _selectedColor = value;
                    OnPropertyChanged(nameof(SelectedColor));
                }
            }
        }

        /// <summary>
        /// FontSize starts at 15 until a caller sets another size.
        /// </summary>
        int _fontSize = 15;
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if(_fontSize!=value)
                {
                    _fontSize= value;
                    OnPropertyChanged(nameof(FontSize));
                }
            }
        }

        string _fontFamily;
        public string FontFamily
        {
            get { return _fontFamily; }
            set
            {
                // Same ordinal check as SelectedText, so repeated assignments of an equal family
                // name raise nothing.
                if (string.Equals(_fontFamily, value, StringComparison.Ordinal))
                    return;

                _fontFamily = value;
                OnPropertyChanged(nameof(FontFamily));
            }
        }
    }
}
