/*
 * A routing effect resolved by its effect name, exposing shadow radius, color and X/Y distance as
 * plain settable properties.
 */
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() : base("ShadowEff.LabelShadowEffect")
        {
        }

        public float Radius { get; set; }
        public Color Color { get; set; }
        public float DistanceX { get; set; }
        public float DistanceY { get; set; }
    }
}
