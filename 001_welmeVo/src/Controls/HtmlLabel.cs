/*
 * A Label subtype with no added members or constructor logic.
 */
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class HtmlLabel : Label
    {
        public HtmlLabel()
        {

        }
    }
}
