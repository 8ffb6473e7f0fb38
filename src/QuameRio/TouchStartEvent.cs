/*
 * Records where a touch began as a UIEvent, with the same shift flag and optional direction as the
 * end event. ToString formats them in the same bracketed style.
 */
using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;

namespace QuameRio
{
    public class TouchStartEvent : UIEvent
    {
        public bool Shifted;
        public float X, Y;
        public EventDirection? Direction;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[TouchStartEvent: ");
            sb.AppendFormat("X,Y: {0},{1}", X, Y);
            if (Shifted)
            {
                sb.Append(", Shifted");
            }
            // The direction is written only when it has a value.
            if (Direction.HasValue)
            {
                sb.AppendFormat($", Direction: {Direction.Value}");
            }
            sb.Append(']');

            return sb.ToString();
        }
    }
}
