using System;
using Zendazo.Runtime;

namespace Zendazo.Lib
{
    /// <summary>
    /// The script's "convert" library: the runtime's conversions of any value to a number, an
    /// integer, a boolean or a string.
    /// </summary>
    public class ConvertLibrary
    {
        public double constmethod_to_number(object o)
        {
            return Coerce.ToNumber(o);
        }

        public int constmethod_to_int(object o)
        {
            return Coerce.ToInteger(o);
        }

        public bool constmethod_to_bool(object o)
        {
            return Coerce.ToBoolean(o);
        }

        public string constmethod_to_string(object o)
        {
            return Coerce.ToString(o);
        }
    }
}
