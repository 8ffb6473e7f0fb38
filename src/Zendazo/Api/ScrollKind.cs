namespace Zendazo.Api
{
    /// <summary>The kind of scrolling container a scroll candidate is (see ScrollRouting.Supports).</summary>
    internal enum ScrollKind
    {
        ScrollPanel,
        DynamicList,
        List,
        Grid,
        PageGrid
    }
}
