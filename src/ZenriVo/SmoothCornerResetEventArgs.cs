/*
 * Event data that carries one settable value, NewRadius.
 */
using System;


namespace ZenriVo
{
    public class SmoothCornerResetEventArgs: EventArgs
    {
        public double NewRadius { get; set; }
    }
}
