using System.ComponentModel;
using welmeVo.Controls;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(SnapListView), typeof(welmeVo.Droid.Renderers.SnapListViewRenderer))]
namespace welmeVo.Droid.Renderers
{
    /// <summary>
    /// The item the wheel snaps to becomes the list's SelectedIndex and is reported through
    /// SelectedIndexChanged.
    /// </summary>
    public class SnapListViewRenderer : ViewRenderer<SnapListView, Android.Views.View>
    {
        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(SnapListView.SelectedIndex))
                Element.SelectedIndexChanged?.Invoke(Element.SelectedIndex);
        }
    }
}
