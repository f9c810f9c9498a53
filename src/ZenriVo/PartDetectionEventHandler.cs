/*
 * Declares a callback type that takes a list of detected part tree items and returns nothing.
 */
using System.Collections.Generic;
using UnfoldFileFormat;

namespace ZenriVo
{
    public delegate void PartDetectionEventHandler(List<PartDetectionTreeItem> args);

}
