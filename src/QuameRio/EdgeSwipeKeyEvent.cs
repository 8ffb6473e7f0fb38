/*
 * Input event types. KeyEvent marks a modified key by prefixing its name with "^".
 * EdgeSwipeKeyEvent reuses the key pipeline under the fixed key "EDGESWIPE" and adds the edge,
 * position and swipe length.
 */
namespace QuameRio;

public class KeyEvent
{
    public KeyEvent (bool isModified, string key, bool isRepeat = false) { Key = isModified ? "^" + key : key; IsRepeat = isRepeat; IsModified = isModified; }

    public string Key { get; private set; }
    public bool IsRepeat { get; private set; }
    public bool IsModified { get; private set; }
    public bool IsShifted { get; set; }
    public bool IsPrintable
    {
        get
        {
            // Example: KeyEvent(true, "A") has Key "^A", which is two characters and so not
            // printable. "SPACE" is the only named key that counts as printable.
            if (Key.Length == 1 && char.IsLetterOrDigit(Key[0])) return true;
            else if (Key == "SPACE") return true;
            else return false;
        }
    }
}

public class EdgeSwipeKeyEvent : KeyEvent
{
    public EdgeSwipeKeyEvent(Direction direction, double position, SwipeLength distance) : base(false, "EDGESWIPE")
    {
        FromEdge = direction;
        Position = position;
        Distance = distance;
    }

    public Direction FromEdge { get; private set; }
    public double Position { get; private set; }
    public SwipeLength Distance { get; private set; }
}
