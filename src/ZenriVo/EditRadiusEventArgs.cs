/*
 * Holds a list of EditRadius entries in its settable _value property.
 */
using System.Collections.Generic;
using ZenriVo;


namespace ZenriVo
{
    public class EditRadiusEventArgs
    {
        public List<EditRadius> _value
        { get; set; }

        public EditRadiusEventArgs() { }

    }
}
