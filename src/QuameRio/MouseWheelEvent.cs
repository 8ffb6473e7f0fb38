/*
 * Describes one wheel or trackpad scroll step as a UIEvent. It holds the pointer position, deltas
 * on both axes, optional phase and direction, and flags recording which axes were handled.
 * ToString lists only the parts that are present or set, so a quiet event prints as a short
 * string.
 */
using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;

namespace QuameRio
{
    public class MouseWheelEvent : UIEvent
    {
        public float X, Y;
        public double VerticalLines;
        public double HorizontalLines;
        public bool Reversed;
        public bool IsPixels;
        /// <summary>
        /// ToString prints a null Phase as UnFinal rather than leaving it out.
        /// </summary>
        public WheelPhase? Phase;
        public EventDirection? Direction;

        /// <summary>
        /// The two axes have separate handled flags, and ToString reports each one on its own.
        /// </summary>
        public bool HandledHorizontal, HandledVertical;
        public bool RanHorizontalWheel;

        public bool FromTrackpad;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[MouseWheelEvent: ");
            sb.AppendFormat("X,Y: {0},{1}", X, Y);
            sb.AppendFormat(", H,V: {0},{1}", HorizontalLines, VerticalLines);
            if (Reversed)
            {
                sb.Append(", Reversed");
            }
            if (FromTrackpad)
            {
                sb.Append(", FromTrackpad");
            }
            // ToString always writes either IsPixels or IsNotPixels, so the unit flag appears in
            // every dump.
            sb.AppendFormat(", Is{0}Pixels", IsPixels ? "" : "Not");
            if (Phase.HasValue)
            {
                sb.AppendFormat(", Phase: {0}", Phase.Value);
            }
            else
            {
                sb.Append(", UnFinal");
            }
            if (Direction.HasValue)
            {
                sb.AppendFormat($", Direction: {Direction.Value}");
            }
            if (HandledVertical)
            {
                sb.Append(", HandledVertical");
            }
            if (HandledHorizontal)
            {
                sb.Append(", Horizontal");
            }
            sb.Append(']');
            return sb.ToString();
        }
    }
}
