/*
 * A subclass of Picker that adds no members of its own.
 */
using Xamarin.Forms;

namespace welmeVo.Utils.Controls
{
    public class BorderlessPicker : Picker
    {
        public BorderlessPicker()
        {

        }
    }
}
