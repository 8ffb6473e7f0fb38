namespace QuameRio;

/// <summary>
/// Exposes "ctx" to the cell's children and holds the one widget the cell template produces.
/// </summary>
[BrooObject(ScopeVariables = new[] { "ctx" }, ScopingBehavior = ScopingBehavior.ScopeChildren)]
public class GridCellTemplateInstance
{
    [BrooConstructor]
    public GridCellTemplateInstance(IScope scope)
    {
        Scope = scope; // has to be named Scope (see [BrooObject] above)
    }

    public Widget? Widget;
    public IScope? Scope;

    [BrooChildObject(Count = ChildCount.One)]
    public void AddChild(Widget w)
    {
        Widget = w;
    }
}
