namespace Eldelin;

/// <summary>
/// Two values kept together, such as a callback and the thread to post it on.
/// </summary>
public class Pair<TFirst, TSecond>
{
    public Pair(TFirst first, TSecond second)
    {
        First = first;
        Second = second;
    }

    public TFirst First { get; }

    public TSecond Second { get; }
}
