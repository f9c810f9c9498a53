/*
 * Event data carrying the two chamfer values to apply after a reset.
 */
using System;
using System.Runtime.CompilerServices;

namespace ZenriVo
{
    public class ChamferParametersResetEventArgs : EventArgs
    {
        public double NewChamfer0 { get; set; }

        public double NewChamfer1 { get; set; }
    }
}
