namespace Eldelin.Msg.Common
{
    /// <summary>
    /// One group of a library progress report (LibraryProgress.Data). No caller reads its
    /// fields yet, so it holds none.
    /// </summary>
    public class ProgressGroup
    {
    }
}
