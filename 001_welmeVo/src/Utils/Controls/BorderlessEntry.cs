/*
 * A subclass of Entry that adds no members of its own.
 */
using Xamarin.Forms;

namespace welmeVo.Utils.Controls
{
    public class BorderlessEntry :Entry
    {

        public BorderlessEntry()
        {

        }

    }
}
