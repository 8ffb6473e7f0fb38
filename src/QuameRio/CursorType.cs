namespace QuameRio
{
    /// <summary>The mouse cursor a widget asks for while the pointer is over it.</summary>
    public enum CursorType
    {
        Default,
        Clickable,
        TextInput,
    }
}
