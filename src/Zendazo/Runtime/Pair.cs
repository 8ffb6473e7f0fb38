using System.Runtime.InteropServices;
using Zendazo;

namespace Zendazo.Runtime
{
    /// <summary>
    /// Sequential layout fixes the field order: Start, then Count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct Pair
    {
        public int Start;
        public int Count;
    }
}
