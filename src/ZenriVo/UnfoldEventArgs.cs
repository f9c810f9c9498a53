/*
 * Event data for a finished unfold: the file path, plus optionally an external-contour entity
 * count.
 */
using System;

namespace ZenriVo
{
    public class UnfoldEndEventArgs
    {
        public String FilePath { get; set; }
        public long ExternalContourEntitiesCount { get; set; }
    }
    public class UnfoldEndEventArgsForRalnefen
    {
        public String FilePath { get; set; }
    }
}
