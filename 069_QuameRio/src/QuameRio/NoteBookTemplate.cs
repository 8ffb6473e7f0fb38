namespace QuameRio
{
    /// <summary>
    /// Each instance gets its own isolated scope exposing the owning notebook as _notebookctx.
    /// </summary>
    [BrooObject(ScopeVariables = new string[] { "_notebookctx" }, ScopingBehavior = ScopingBehavior.Isolated)]
    public class NoteBookTemplate
    {
        public Widget Widget;
        public IScope Scope;

        [BrooConstructor]
        public NoteBookTemplate(IScope scope)
        {
            Scope = scope;
        }

        // Each added widget replaces the previous one, so only the last child is kept.
        [BrooChildObject(Count = ChildCount.OneMany)]
        public void AddChild(Widget c)
        {
            Widget = c;
        }
    }
}
