/*
 * A Xamarin.Forms view that holds a selected grid cell as two bindable integer indexes, each
 * defaulting to 0 and bound two-way. A change to either index goes through one shared static
 * callback, which raises SelectionChanged with both current indexes.
 */
using System;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class CrosshairGridContainer : Xamarin.Forms.View
    {
        /// <summary>
        /// Both properties register the same callback, so changing one index raises the event once
        /// and also carries the other index's current value.
        /// </summary>
        public static readonly BindableProperty HorizontalCellIndexProperty = BindableProperty.Create(nameof(HorizontalCellIndex), typeof(int), typeof(CrosshairGridContainer), 0, BindingMode.TwoWay, propertyChanged: OnSelectionChanged);
        public static readonly BindableProperty VerticalCellIndexProperty = BindableProperty.Create(nameof(VerticalCellIndex), typeof(int), typeof(CrosshairGridContainer), 0, BindingMode.TwoWay, propertyChanged: OnSelectionChanged);

        public int HorizontalCellIndex
        {
             get { return (int)GetValue(HorizontalCellIndexProperty); }
            set
            {
                // An equal value returns early, so the property is neither set nor reported as
                // changed.
                if (HorizontalCellIndex == value)
                    return;
                SetValue(HorizontalCellIndexProperty, value);
                OnPropertyChanged();
            }
        }

        public int VerticalCellIndex
        {
            get { return (int)GetValue(VerticalCellIndexProperty); }
            set
            {
                if (VerticalCellIndex == value)
                    return;
                SetValue(VerticalCellIndexProperty, value);
                OnPropertyChanged();
            }
        }

        public event EventHandler<PointEventArgs> SelectionChanged;

        private static void OnSelectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CrosshairGridContainer).OnSelectionChanged();
        }

        void OnSelectionChanged()
        {
            // The horizontal index becomes X and the vertical index becomes Y.
            SelectionChanged?.Invoke(this, new PointEventArgs { X = HorizontalCellIndex, Y = VerticalCellIndex });
        }
    }
}
