/*
 * A transparent button that carries an arbitrary Tag object and an integer Index, each raising a
 * change notification only when its value changes.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class TaggedButton : TransparentButton
    {
        object _tag;
        public object Tag
        {
            get => _tag;
            set
            {
                // Object.Equals copes with null on either side and uses the tag's own Equals, so
                // assigning an equal but distinct object raises no notification.
                if (Object.Equals(_tag,value))
                    return;

                _tag = value;
                OnPropertyChanged(nameof(Tag));
            }
        }

        public int Index
        {
            get => _index;
            set
            {
                if (_index == value)
                    return;

                _index = value;
                OnPropertyChanged(nameof(Index));
            }
        }


        int _index;
    }
}
