/*
 * Provides a Xamarin.Forms view whose bindable double Value can be stepped up or down by 1 within
 * Minimum and Maximum, and which shows two images whose sources come from the string properties
 * Image1 and Image2. Value binds TwoWay by default, so a step made by IncreaseValue or
 * DecreaseValue flows back to the bound source. Image strings are copied onto img1 and img2 only
 * while a BindingContext is attached. Whenever a context is attached, both images are refreshed
 * from the current strings.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Controls
{
    public partial class SliderEqView : ContentView
    {
        /// <summary>
        /// Value, Minimum and Maximum all default to double.MinValue until set.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(double), typeof(SliderEqView), double.MinValue, BindingMode.TwoWay, propertyChanged: OnValueChanged);

        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SliderEqView), double.MinValue);

        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SliderEqView), double.MinValue);

        public static readonly BindableProperty Image1Property = BindableProperty.Create(nameof(Image1), typeof(string), typeof(SliderEqView), "", BindingMode.OneWay, propertyChanged: OnImage1Changed);

        public static readonly BindableProperty Image2Property = BindableProperty.Create(nameof(Image2), typeof(string), typeof(SliderEqView), "", BindingMode.OneWay, propertyChanged: OnImage2Changed);

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set
            {
                // Assigning the current value returns early, so no change notification is raised
                // for it. Bindings call SetValue directly, so they do not pass through this check.
                if (Minimum == value)
                    return;
                SetValue(MinimumProperty, value);
                OnPropertyChanged(nameof(Minimum));
            }
        }
        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set
            {
                if (Maximum == value)
                    return;
                SetValue(MaximumProperty, value);
                OnPropertyChanged(nameof(Maximum));
            }
        }
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set
            { 
                if (Value == value)
                    return;
                SetValue(ValueProperty, value);
                OnPropertyChanged(nameof(Value));
            }
        }

        public string Image1
        {
            get { return (string)GetValue(Image1Property); }
            set
            {
                if (Image1 == value)  
                    return;
                SetValue(Image1Property, value);
                OnPropertyChanged(nameof(Image1));
            }
        }

        public string Image2
        {
            get { return (string)GetValue(Image2Property); }
            set
            {
                if (Image2 == value)
                    return;
                SetValue(Image2Property, value);
                OnPropertyChanged(nameof(Image2));
            }
        }

        /// <summary>
        /// Dispatches the static bindable-property callback to the instance that changed.
        /// </summary>
        private static void OnValueChanged(BindableObject bindable, object oldvalue, object newvalue) => (bindable as SliderEqView).ValueChanged(bindable, oldvalue, newvalue);
        private static void OnImage1Changed(BindableObject bindable, object oldvalue, object newvalue) => (bindable as SliderEqView).Image1Changed(bindable, oldvalue, newvalue);
        private void Image1Changed(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Changes that arrive while no BindingContext is attached are copied to img1 once
            // one is (OnBindingContextChanged).
            if (bindable.BindingContext is null)
                return;
            // The cast uses ImageSource's conversion from string, which turns a file name or URI
            // into an image source.
            img1.Source = (ImageSource)Image1;
        }
        private static void OnImage2Changed(BindableObject bindable, object oldvalue, object newvalue) => (bindable as SliderEqView).Image2Changed(bindable, oldvalue, newvalue);
        private void Image2Changed(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable.BindingContext is null)
                return;
            img2.Source = (ImageSource)Image2;
        }

        public SliderEqView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Images set while no BindingContext was attached are shown once one is.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The old and new arguments are ignored; the handlers read the current Image1 and
            // Image2, so null is passed as the old value.
            Image1Changed(this, null, Image1);
            Image2Changed(this, null, Image2);
        }

        void IncreaseValue(object sender, EventArgs e)
        { 
            // With Value 9 and Maximum 10 the result is 10 and is stored; from 10 the result would
            // be 11 and Value stays 10. Value is never clamped to Maximum.
            var val = Value + 1;
            if (val <= Maximum)
                Value = val;
        }
        void DecreaseValue(object sender, EventArgs e)
        {
            var val = Value - 1;
            // With Minimum 0 and Value 0.5 the result would be -0.5, so Value stays 0.5 rather
            // than dropping to 0.
            if (val >= Minimum)
                Value = val;
        }
    }
}
