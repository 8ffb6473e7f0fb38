namespace QuameRio;

/// <summary>The screen edge an edge swipe starts from.</summary>
public enum Direction
{
    Left,
    Top,
    Right,
    Bottom,
}

/// <summary>How far an edge swipe travelled: a short pull or a long one.</summary>
public enum SwipeLength
{
    Short,
    Long,
}
