/*
 * Selector base: SelectTemplate returns null for every item unless overridden.
 */
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class DataTemplateSelector
    {
        public virtual DataTemplate SelectTemplate(object item, BindableObject container)
        {
            return null;
        }
    }
}
