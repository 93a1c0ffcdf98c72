/*
 * Declares a button type that adds nothing to ButtonBase.
 */
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class RepeatButton : ButtonBase
    {
    }
}
