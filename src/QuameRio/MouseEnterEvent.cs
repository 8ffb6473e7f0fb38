/*
 * Holds the pointer position and hit list for a mouse-enter notification. ToString formats both
 * into one bracketed string for debugging.
 */
using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;

namespace QuameRio
{
    public class MouseEnterEvent
    {
        public float X, Y;
        public HitList Hits;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[MouseEnterEvent: ");
            sb.AppendFormat("X,Y: {0},{1}", X, Y);
            sb.AppendFormat("Hits: {0}", Hits);
            sb.Append(']');
            return sb.ToString();
        }
    }
}
