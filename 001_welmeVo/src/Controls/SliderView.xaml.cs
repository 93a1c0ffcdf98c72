/*
 * A numeric stepper control that holds a bindable Value with Minimum and Maximum limits, and
 * offers two handlers that move Value up or down by one. Each step is applied only if the result
 * stays within the limits; otherwise Value is left unchanged. Every change to Value, from a step
 * or a binding, is routed through OnValueChanged.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderView : ContentView
    {
        /// <summary>
        /// Value binds two-way by default, so steps made here are written back to the bound source.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
                    BindableProperty.Create(nameof(Value), typeof(double), typeof(SliderView), Double.MinValue, BindingMode.TwoWay, null, OnValueChanged, null, null);

        public static readonly BindableProperty MinimumProperty =
                   BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SliderView), Double.MinValue, BindingMode.OneWay, null, null, null, null);

        /// <summary>
        /// Minimum defaults to Double.MinValue and Maximum to Double.MaxValue, so until they are
        /// set the buttons step without a limit.
        /// </summary>
        public static readonly BindableProperty MaximumProperty =
                    BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SliderView), Double.MaxValue, BindingMode.OneWay, null, null, null, null);

      

        public SliderView()
        {
            InitializeComponent();
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }

            set
            {
                // Only a value that differs from the current one is stored, so assigning the same
                // number raises no change.
                if (Minimum != value)
                {
                    SetValue(MinimumProperty, value);
                    // With no argument, the caller's member name is used, so the notice is raised
                    // under this property's name.
                    OnPropertyChanged();
                }
            }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }

            set
            {
                if (Maximum != value)
                {
                    SetValue(MaximumProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }

            set
            {
                if (Value != value)
                {
                    SetValue(ValueProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Forwards the old and new values unchanged to the instance's ValueChanged method.
        /// </summary>
        private static void OnValueChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((SliderView)bindable).ValueChanged(bindable, oldvalue, newvalue);            
        }
         void IncreaseValue(object sender, EventArgs e)
        {
            // With Value 9 and Maximum 10 the result is 10 and is applied; from 10 the candidate
            // 11 exceeds Maximum, so Value stays 10.
            var v = Value + 1;
            if (v <= Maximum)
                Value = v;
        }

        void DecreaseValue(object sender, EventArgs e)
        {
            // Mirrors IncreaseValue: with Minimum 0, a Value of 0 stays 0 because the candidate -1
            // is below the limit.
            var v = Value - 1;
            if (v >= Minimum)
                Value = v;
        }
    }
}
