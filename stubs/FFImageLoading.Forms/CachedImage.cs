// Stands in for FFImageLoading.Forms: CachedImage is a Xamarin.Forms Image (Source, Aspect and the
// View members), drawn by the platform like any image; CachedImageRenderer.Init is the Android side.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image { }
}

namespace FFImageLoading.Forms.Platform
{
    public class CachedImageRenderer
    {
        /// <summary>Images are drawn by the platform's own image renderer, so there is nothing to register.</summary>
        public static void Init(bool? enableFastRenderer) { }
    }
}
