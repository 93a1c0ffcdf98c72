// Stands in for FFImageLoading.Svg.Forms: SvgCachedImage, a CachedImage whose Source is an SVG
// (e.g. "resource://welmeVo.Resources.X.svg").
using FFImageLoading.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage { }
}
