/*
 * Range slider adding ValueChangedEx, which OnValueChanged raises with a null argument when
 * handlers exist.
 */
using Syncfusion.SfRangeSlider.XForms;

namespace welmeVo.Controls
{
    public class XfSlider : SfRangeSlider
    {
        public event SfRangeSlider.ValueEventHandler ValueChangedEx;
        public void OnValueChanged()
        {
            ValueChangedEx?.Invoke(this, null);
        }
    }
}
