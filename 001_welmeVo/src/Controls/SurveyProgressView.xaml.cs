/*
 * Content view with compiled XAML whose Progress bindable property forwards every value change,
 * with old and new values, to the instance's ProgressChanged method.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace welmeVo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SurveyProgressView : ContentView
    {
        public SurveyProgressView()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Because the default is Double.MinValue, a first assignment of any real progress, even 0,
        /// differs from it and fires the callback. TwoWay by default lets bound sources receive
        /// values set inside the control.
        /// </summary>
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create("Progress",
                                                                      typeof(double),
                                                                       typeof(SurveyProgressView),
                                                                       defaultValue: Double.MinValue,
                                                                       propertyChanged: OnProgressChanged,
                                                                       defaultBindingMode: BindingMode.TwoWay);


        public double Progress
        {
            get { return (double)GetValue(ProgressProperty); }
            set
            {
                if (Progress == value)
                    return;
                SetValue(ProgressProperty, value);

                OnPropertyChanged();
            }
        }

        private static void OnProgressChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The cast holds because the property is registered with SurveyProgressView as its
            // declaring type.
            var control = (SurveyProgressView)bindable;
            control.ProgressChanged(bindable, oldvalue, newvalue);
        }
    }
}
