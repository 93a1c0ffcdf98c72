using Xamarin.Forms;

namespace welmeVo.Controls
{
    /// <summary>
    /// Common base of the app's buttons (TransparentButton, RepeatButton); a plain Button.
    /// </summary>
    public class ButtonBase : Button
    {
    }
}
