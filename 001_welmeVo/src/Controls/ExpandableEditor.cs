/*
 * An editor that asks to be re-measured as its text changes, so it can grow with its content up to
 * a height limit. On iOS the limit comes from the MaxAcceptableHeight callback, with no limit when
 * it is unset; on Android it is a fixed 300 units. On other platforms a text change does nothing.
 */
using System;
using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class ExpandableEditor : Editor
    {
        private Action _forceFocus;
        public Action ForceFocus
        {
            get
            {
                return _forceFocus;
            }
            set
            {
                if(Equals(_forceFocus, value))
                    return;
                _forceFocus = value;
                OnPropertyChanged(nameof(ForceFocus));
            }
        }

        /// <summary>
        /// Called on every iOS text change while set; its result is compared with the current
        /// laid-out height.
        /// </summary>
        private Func<System.Int32> _maxAcceptableHeight;
        public Func<System.Int32> MaxAcceptableHeight
        {
            get
            {
                return _maxAcceptableHeight;
            }
            set
            {
                if (Equals(_maxAcceptableHeight, value))
                    return;
                _maxAcceptableHeight = value;
                OnPropertyChanged(nameof(MaxAcceptableHeight));
            }
        }

        public ExpandableEditor()
        { 
            TextChanged += (sender, e) => 
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    if (MaxAcceptableHeight != null)
                    {
                        if (this.Height < MaxAcceptableHeight() )
                        {
                            this.InvalidateMeasure();
                        }
                    }
                    else
                    {
                        this.InvalidateMeasure();
                    }
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    // E.g. a height of 280 still re-measures; 300 or more does not.
                    if (this.Height < 300)
                    {
                        this.InvalidateMeasure();
                    }
                }
            };
        }
    }
}
