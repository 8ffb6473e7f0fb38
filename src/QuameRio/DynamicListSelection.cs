/*
 * Lets the selectionobject property be set; the selection helpers re-read it for each item.
 */
using Zendazo;
using Zendazo.Runtime;
using System.Runtime.CompilerServices;

namespace QuameRio
{
    public partial class DynamicList
    {
        [ZendazoProperty("selectionobject")]
        public object _selectionobjecteq { set { _selectionobjectprop.Set(this, value); } }
    }
}
