/*
 * Event data carrying a settable integer X and Y pair.
 */
using System;

namespace welmeVo.Controls
{
    public class PointEventArgs : EventArgs
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
