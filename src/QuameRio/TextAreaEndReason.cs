namespace QuameRio
{
    /// <summary>Why a native text area stopped editing.</summary>
    public enum TextAreaEndReason
    {
        Submit,
        Cancel,
        Blur,
        Tab,
        ReverseTab,
    }
}
