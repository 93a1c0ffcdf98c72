using System.ComponentModel;
using welmeVo.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SegmentedControl), typeof(welmeVo.Droid.Renderers.SegmentedControlRenderer))]
namespace welmeVo.Droid.Renderers
{
    /// <summary>
    /// A segment the user selects reports its text back to the control, which raises the
    /// control's ValueChanged.
    /// </summary>
    public class SegmentedControlRenderer : ViewRenderer<SegmentedControl, Android.Views.View>
    {
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(SegmentedControl.SelectedSegment) && Element.SelectedSegment >= 0 && Element.SelectedSegment < Element.Children.Count)
                Element.SelectedText = Element.Children[Element.SelectedSegment].Text;
        }
    }
}
