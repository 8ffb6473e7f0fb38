namespace QuameRio
{
    /// <summary>
    /// Each cell template gets an isolated scope exposing its context as ctx.
    /// </summary>
    [BrooObject(ScopeVariables = new string[] { "ctx" }, ScopingBehavior = ScopingBehavior.Isolated)]
    public class PageGridCellTemplateInstance
    {
        public Widget Widget;
        public IScope Scope;

        [BrooConstructor]
        public PageGridCellTemplateInstance(IScope scope)
        {
            Scope = scope;
        }

        // Each added widget replaces the previous one, so only the last is kept.
        [BrooChildObject(Count = ChildCount.OneMany)]
        public void AddChild(Widget w)
        {
            Widget = w;
        }
    }
}
