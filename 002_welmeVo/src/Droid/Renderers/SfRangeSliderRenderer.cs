/*
 * Hosts the Xamarin.Forms XfSlider on Android by creating a subclass of the native range slider
 * and keeping both sides in step. When an element is attached, the renderer reads the public
 * property names of the Forms slider type and feeds each one through SfRangeSliderMapping, which
 * copies the matching values onto the native control. Later Forms property changes take the same
 * mapping path. Native value changes flow the other way: NativeSlider forwards them through
 * ValueChangedDelegate to the renderer, which writes Value back to the Forms slider and uses
 * reflection to raise its non-public ValueChanging path. Custom labels are converted item by item
 * through ItemsMapping.
 */
using System.ComponentModel;
using Com.Syncfusion.Sfrangeslider;
using Syncfusion.SfRangeSlider.XForms;
using Android.Content;
using welmeVo.Controls;
using Xamarin.Forms.Platform.Android;
using System.Linq;
using System.Collections.Generic;
using System;
using System.Reflection;

[assembly: Xamarin.Forms.ExportRenderer(typeof(XfSlider), typeof(welmeVo.Droid.Renderers.SfRangeSliderRenderer))]
namespace welmeVo.Droid.Renderers
{
    /// <summary>
    /// Renderer exported for XfSlider. It holds the Forms element and its native counterpart from
    /// the last non-null NewElement, and both the initial sync and later property changes read
    /// these two fields.
    /// </summary>
    public class SfRangeSliderRenderer : ViewRenderer<XfSlider, NativeSlider>
    {
        XfSlider rangeSlider;

        NativeSlider nativeRangeSlider;
        /// <summary>
        /// Runs only for a non-null NewElement. It builds the native slider, pushes every current
        /// Forms value onto it, installs it as the native control and then attaches the
        /// native-to-Forms value callback.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<XfSlider> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null)
            {
                rangeSlider = e.NewElement;
                nativeRangeSlider = new NativeSlider(Xamarin.Forms.Forms.Context);
                nativeRangeSlider.SetupListner();
                
                // The list holds every public property name of the Forms SfRangeSlider type,
                // including inherited ones, not only changed ones. Names the mapping does not
                // recognise are ignored, so this acts as a full initial copy, done in whatever
                // order reflection returns the names.
                List<string> propertiesChanged = GetPropertiesChanged(typeof(Syncfusion.SfRangeSlider.XForms.SfRangeSlider), rangeSlider);
                foreach (var item in propertiesChanged)
                {
                    // ValueChangedDelegate is still null at this point, so any native ValueChanged
                    // raised while the initial values are applied is dropped by NativeSlider
                    // rather than echoed back to the Forms slider.
                    sfRangeSliderMapping.OnRangeSliderPropertiesChanged(item, rangeSlider, nativeRangeSlider);
                }
                SetNativeControl(nativeRangeSlider);
                propertiesChanged.Clear();

                // Native changes reach the Forms side as integers. Assigning Value on the Forms
                // element can raise its property change, which OnElementPropertyChanged maps back
                // onto the native slider when ShowRange is false.
                nativeRangeSlider.ValueChangedDelegate = (int val) =>
                {
                    this.rangeSlider.Value = val;

                    // You need to assign these 2 value manually because they don't support public setter
                    Syncfusion.SfRangeSlider.XForms.ValueEventArgs valueEventArgs = new Syncfusion.SfRangeSlider.XForms.ValueEventArgs();
                    // Setting "Value" through SetInternalProperty also assigns the Forms slider's
                    // Value again, as a double converted from the float, so for val 42 the slider
                    // ends at 42.0 either way.
                    SetInternalProperty(typeof(Syncfusion.SfRangeSlider.XForms.ValueEventArgs), valueEventArgs, "Value", (float)val, rangeSlider);
                    // The "RangeSlider" name matches none of the special cases in
                    // SetInternalProperty, so this only fills the event args.
                    SetInternalProperty(typeof(Syncfusion.SfRangeSlider.XForms.ValueEventArgs), valueEventArgs, "RangeSlider", rangeSlider, rangeSlider);

                    // Calls the Forms slider's non-public RaiseValueChanging with the prepared
                    // args so ValueChanging subscribers see the native change; if the method is
                    // not found, nothing is raised.
                    TriggerInternalMethod(typeof(Syncfusion.SfRangeSlider.XForms.SfRangeSlider), rangeSlider, "RaiseValueChanging", valueEventArgs);
                };


            }
        }

        /// <summary>
        /// Looks up a non-public instance method by name on the given type and invokes it on obj
        /// with args. It returns the method's return value, or null when the method is not found or
        /// the invocation throws.
        /// </summary>
        public static object TriggerInternalMethod(Type type, object obj, string methodName, params object[] args)
        {
            object retValue = null;

            try
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.NonPublic | BindingFlags.Instance);
                if (method != null)
                {
                    // invoke the private method
                    retValue = method.Invoke(obj, args);
                }
            }
            catch (Exception)
            {

            }

            return retValue;
        }

        public static void SetInternalProperty(Type type, object obj, string propertyName, object value, Syncfusion.SfRangeSlider.XForms.SfRangeSlider formsrangeSlider)
        {
            PropertyInfo propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo != null)
            {
                propertyInfo.SetValue(obj, value);

                if (propertyName.Equals("Value"))
                {
                    formsrangeSlider.Value = Convert.ToDouble(value);

                }
                else if (propertyName.Equals("Start"))
                {
                    formsrangeSlider.RangeStart = Convert.ToDouble(value);
                }
                else if (propertyName.Equals("End"))
                {
                    formsrangeSlider.RangeEnd = Convert.ToDouble(value);
                }
            }
        }

        /// <summary>
        /// Forwards each Forms property change to a fresh mapping instance. The mapping keeps no
        /// state between calls beyond the native slider reference it is handed, so using a new
        /// instance here behaves like reusing the field.
        /// </summary>
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // XfSlider derives from the Forms SfRangeSlider, because it is passed where that type
            // is required, so changes from the rendered element pass this check.
            if (sender is Syncfusion.SfRangeSlider.XForms.SfRangeSlider)
            {
                new SfRangeSliderMapping().OnRangeSliderPropertiesChanged(e.PropertyName, rangeSlider, nativeRangeSlider);
            }
        }

        /// <summary>
        /// Returns the names of all public properties of type, inherited ones included. The obj
        /// argument plays no part in the result.
        /// </summary>
        public static List<string> GetPropertiesChanged(Type type, object obj)
        {
            return type.GetProperties().Select(p => p.Name).ToList();
        }

        /// <summary>
        /// Initialised with the renderer instance, so it is ready before the first OnElementChanged
        /// uses it for the initial sync.
        /// </summary>
        private SfRangeSliderMapping sfRangeSliderMapping = new SfRangeSliderMapping();
    }

    /// <summary>
    /// Translates one Forms property name at a time into the matching assignment on the native
    /// slider. It converts colours with ToAndroid and maps each Forms enum onto the native enum of
    /// the same meaning.
    /// </summary>
    public class SfRangeSliderMapping
    {
        Com.Syncfusion.Sfrangeslider.SfRangeSlider nativerangeSlider;

        /// <summary>
        /// The LabelColor test stands on its own, so a LabelColor name also runs through the
        /// following else-if chain, where it matches nothing. Every other name reaches at most one
        /// branch.
        /// </summary>
        public void OnRangeSliderPropertiesChanged(string propertyName, Syncfusion.SfRangeSlider.XForms.SfRangeSlider formsRangeSlider, Com.Syncfusion.Sfrangeslider.SfRangeSlider nativeRangeSlider)
        {
            nativerangeSlider = nativeRangeSlider;

            if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.LabelColorProperty.PropertyName)
            {
                nativerangeSlider.Labelcolor = formsRangeSlider.LabelColor.ToAndroid();
            }
            if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.TickPlacementProperty.PropertyName)
            {
                if (formsRangeSlider.TickPlacement == Syncfusion.SfRangeSlider.XForms.TickPlacement.TopLeft)
                {
                    nativerangeSlider.TickPlacement = Com.Syncfusion.Sfrangeslider.TickPlacement.TopLeft;
                }
                else if (formsRangeSlider.TickPlacement == Syncfusion.SfRangeSlider.XForms.TickPlacement.BottomRight)
                {
                    nativerangeSlider.TickPlacement = Com.Syncfusion.Sfrangeslider.TickPlacement.BottomRight;
                }
                else if (formsRangeSlider.TickPlacement == Syncfusion.SfRangeSlider.XForms.TickPlacement.Inline)
                {
                    nativerangeSlider.TickPlacement = Com.Syncfusion.Sfrangeslider.TickPlacement.Inline;
                }
                else if (formsRangeSlider.TickPlacement == Syncfusion.SfRangeSlider.XForms.TickPlacement.Outside)
                {
                    nativerangeSlider.TickPlacement = Com.Syncfusion.Sfrangeslider.TickPlacement.Outside;
                }
                else if (formsRangeSlider.TickPlacement == Syncfusion.SfRangeSlider.XForms.TickPlacement.None)
                {
                    // Forms None corresponds to native NoTicks. A TickPlacement value matching
                    // none of the five cases leaves the native setting unchanged.
                    nativerangeSlider.TickPlacement = Com.Syncfusion.Sfrangeslider.TickPlacement.NoTicks;
                }
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.TickFrequencyProperty.PropertyName)
            {
                nativerangeSlider.TickFrequency = formsRangeSlider.TickFrequency;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.StepFrequencyProperty.PropertyName)
            {
                nativerangeSlider.StepFrequency = formsRangeSlider.StepFrequency;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ShowRangeProperty.PropertyName)
            {
                nativerangeSlider.ShowRange = formsRangeSlider.ShowRange;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ValueProperty.PropertyName)
            {
                // With ShowRange on, the native slider is driven by RangeStart and RangeEnd, so a
                // single Value is pushed only when ShowRange is off.
                if (!formsRangeSlider.ShowRange)
                {
                    nativerangeSlider.Value = formsRangeSlider.Value;
                }
                
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ShowCustomLabelProperty.PropertyName)
            {
                nativerangeSlider.ShowCustomLabel = formsRangeSlider.ShowCustomLabel;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.LabelPlacementProperty.PropertyName)
            {
                // Only BottomRight and TopLeft are handled; any other LabelPlacement leaves the
                // native value as it was.
                if (formsRangeSlider.LabelPlacement == Syncfusion.SfRangeSlider.XForms.LabelPlacement.BottomRight)
                {
                    nativerangeSlider.LabelPlacement = Com.Syncfusion.Sfrangeslider.LabelPlacement.BottomRight;
                }
                else if (formsRangeSlider.LabelPlacement == Syncfusion.SfRangeSlider.XForms.LabelPlacement.TopLeft)
                {
                    nativerangeSlider.LabelPlacement = Com.Syncfusion.Sfrangeslider.LabelPlacement.TopLeft;
                }
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ShowValueLabelProperty.PropertyName)
            {
                nativerangeSlider.ShowValueLabel = formsRangeSlider.ShowValueLabel;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.OrientationProperty.PropertyName)
            {
                // Every orientation other than Horizontal becomes Vertical on the native side.
                if (formsRangeSlider.Orientation == Syncfusion.SfRangeSlider.XForms.Orientation.Horizontal)
                {
                    nativerangeSlider.Orientation = Com.Syncfusion.Sfrangeslider.Orientation.Horizontal;
                }
                else
                {
                    nativerangeSlider.Orientation = Com.Syncfusion.Sfrangeslider.Orientation.Vertical;
                }
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.SnapsToProperty.PropertyName)
            {
                // Anything other than StepValues or Ticks maps to NoSnap.
                if (formsRangeSlider.SnapsTo == Syncfusion.SfRangeSlider.XForms.SnapsTo.StepValues)
                {
                    nativerangeSlider.SnapsTo = Com.Syncfusion.Sfrangeslider.SnapsTo.StepValues;
                }
                else if (formsRangeSlider.SnapsTo == Syncfusion.SfRangeSlider.XForms.SnapsTo.Ticks)
                {
                    nativerangeSlider.SnapsTo = Com.Syncfusion.Sfrangeslider.SnapsTo.Ticks;
                }
                else
                {
                    nativerangeSlider.SnapsTo = Com.Syncfusion.Sfrangeslider.SnapsTo.NoSnap;
                }
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ValuePlacementProperty.PropertyName)
            {
                // Anything other than TopLeft maps to BottomRight.
                if (formsRangeSlider.ValuePlacement == Syncfusion.SfRangeSlider.XForms.ValuePlacement.TopLeft)
                {
                    nativerangeSlider.ValuePlacement = Com.Syncfusion.Sfrangeslider.ValuePlacement.TopLeft;
                }
                else
                {
                    nativerangeSlider.ValuePlacement = Com.Syncfusion.Sfrangeslider.ValuePlacement.BottomRight;
                }
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.MaximumProperty.PropertyName)
            {
                nativerangeSlider.Maximum = formsRangeSlider.Maximum;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.MinimumProperty.PropertyName)
            {
                nativerangeSlider.Minimum = formsRangeSlider.Minimum;
            }
            else if (propertyName.Equals(Syncfusion.SfRangeSlider.XForms.SfRangeSlider.RangeEndProperty.PropertyName))
            {
                // The native range bounds are floats, so the double is narrowed and may lose
                // precision; for example, 0.1 becomes the nearest float to 0.1.
                nativerangeSlider.RangeEnd = (float)formsRangeSlider.RangeEnd;
            }
            else if (propertyName.Equals(Syncfusion.SfRangeSlider.XForms.SfRangeSlider.RangeStartProperty.PropertyName))
            {
                nativerangeSlider.RangeStart = (float)formsRangeSlider.RangeStart;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ToolTipPlacementProperty.PropertyName)
            {
                // BottomRight and TopLeft map directly; any other placement turns the native
                // tooltip off with NoToolTip.
                if (formsRangeSlider.ToolTipPlacement == Syncfusion.SfRangeSlider.XForms.ToolTipPlacement.BottomRight)
                {
                    nativerangeSlider.ToolTipPlacement = Com.Syncfusion.Sfrangeslider.ToolTipPlacement.BottomRight;
                }
                else if (formsRangeSlider.ToolTipPlacement == Syncfusion.SfRangeSlider.XForms.ToolTipPlacement.TopLeft)
                {
                    nativerangeSlider.ToolTipPlacement = Com.Syncfusion.Sfrangeslider.ToolTipPlacement.TopLeft;
                }
                else
                {
                    nativerangeSlider.ToolTipPlacement = Com.Syncfusion.Sfrangeslider.ToolTipPlacement.NoToolTip;
                }
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ToolTipPrecisionProperty.PropertyName)
            {
                nativerangeSlider.ToolTipPrecision = formsRangeSlider.ToolTipPrecision;
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.TrackColorProperty.PropertyName)
            {
                nativerangeSlider.TrackColor = formsRangeSlider.TrackColor.ToAndroid();
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.TrackSelectionColorProperty.PropertyName)
            {
                nativerangeSlider.TrackSelectionColor = formsRangeSlider.TrackSelectionColor.ToAndroid();
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.KnobColorProperty.PropertyName)
            {
                nativerangeSlider.KnobColor = formsRangeSlider.KnobColor.ToAndroid();
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ToolTipBackgroundColorProperty.PropertyName)
            {
                nativerangeSlider.ToolTipBackGroundColor = formsRangeSlider.ToolTipBackgroundColor.ToAndroid();
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.ToolTipTextColorProperty.PropertyName)
            {
                nativerangeSlider.ToolTipTextColor = formsRangeSlider.ToolTipTextColor.ToAndroid();
            }
            else if (propertyName == Syncfusion.SfRangeSlider.XForms.SfRangeSlider.CustomLabelsProperty.PropertyName)
            {
                // A new native list is built on every change and replaces the previous one as a
                // whole, with one converted item for each Forms item in its current order.
                List<Com.Syncfusion.Sfrangeslider.Items> list = new List<Com.Syncfusion.Sfrangeslider.Items>();
                ItemsMapping itemMapping = new ItemsMapping();
                foreach (Syncfusion.SfRangeSlider.XForms.Items item in formsRangeSlider.CustomLabels)
                {
                    list.Add(itemMapping.GetNativeItem(item));
                }
                // This is the same object stored in the nativerangeSlider field at the start of
                // the method.
                nativeRangeSlider.CustomLabels = list;
            }
        }

    }

    /// <summary>
    /// Converts one Forms custom-label item into a new native Items instance by copying its Label
    /// and Value.
    /// </summary>
    public class ItemsMapping
    {
        Com.Syncfusion.Sfrangeslider.Items items;
        public Com.Syncfusion.Sfrangeslider.Items GetNativeItem(Syncfusion.SfRangeSlider.XForms.Items formsitems)
        {
            Com.Syncfusion.Sfrangeslider.Items nativeItems = new Com.Syncfusion.Sfrangeslider.Items();

            // The names come from the native Items type, and OnItemsPropertiesChanged compares
            // them with the Forms Items property names. So only properties named the same on both
            // sides, Label and Value, are copied.
            List<string> propertiesChanged = SfRangeSliderRenderer.GetPropertiesChanged(typeof(Com.Syncfusion.Sfrangeslider.Items), nativeItems);
            foreach (var item in propertiesChanged)
            {
                OnItemsPropertiesChanged(item, formsitems, nativeItems);
            }
            propertiesChanged.Clear();
            return nativeItems;
        }

        /// <summary>
        /// Copies the single property named by propertyName from the Forms item to the native item
        /// and ignores any other name.
        /// </summary>
        public void OnItemsPropertiesChanged(string propertyName, Syncfusion.SfRangeSlider.XForms.Items formsitems, Com.Syncfusion.Sfrangeslider.Items nativeItems)
        {
            items = nativeItems;
            if (propertyName == Syncfusion.SfRangeSlider.XForms.Items.LabelProperty.PropertyName)
            {
                items.Label = formsitems.Label;
            }
            if (propertyName == Syncfusion.SfRangeSlider.XForms.Items.ValueProperty.PropertyName)
            {
                items.Value = formsitems.Value;
            }
        }

    }


    /// <summary>
    /// Native range slider that turns its own ValueChanged event into a call to
    /// ValueChangedDelegate, which lets the renderer react without subscribing to the native event
    /// itself.
    /// </summary>
    public class NativeSlider : Com.Syncfusion.Sfrangeslider.SfRangeSlider
    {
        /// <summary>
        /// Null until the renderer assigns it. While it is null, native value changes are not
        /// forwarded anywhere.
        /// </summary>
        public Action<int> ValueChangedDelegate { get; set; }

        public NativeSlider(Context ctx) : base(ctx)
        {
            // Subscribed in the constructor so that every instance forwards changes from creation
            // onward, once a delegate is set.
            this.ValueChanged += NativeSlider_ValueChanged;
        }

        /// <summary>
        /// The cast to int truncates any fractional part, so a native value of 42.7 reaches the
        /// delegate as 42 and -3.9 as -3.
        /// </summary>
        private void NativeSlider_ValueChanged(object sender, Com.Syncfusion.Sfrangeslider.ValueChangedEventArgs e)
        {
            if (ValueChangedDelegate != null)
                ValueChangedDelegate((int)e.Value);
        }

        public void SetupListner()
        {
        }
    }
}
