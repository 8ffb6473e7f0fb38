using System.Text;
using System.Runtime.CompilerServices;
using System.Linq;

namespace QuameRio
{
    /// <summary>
    /// Double click at X, Y; Shifted marks the shift modifier.
    /// </summary>
    public class TouchDoubleClickEvent : UIEvent
    {
        public bool Shifted;
        public float X, Y;

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[TouchDoubleClickEvent: ");
            sb.AppendFormat("X,Y: {0},{1}", X, Y);
            if (Shifted)
            {
                sb.Append(", Shifted");
            }
            sb.Append(']');

            return sb.ToString();
        }
    }
}
