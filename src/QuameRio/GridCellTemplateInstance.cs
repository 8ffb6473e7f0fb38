/*
 * Holds the single widget produced by a grid cell template together with the scope it was created
 * in, which is where the cell's ctx variable lives.
 */
using Zendazo;
namespace QuameRio;

[ZendazoObject(ScopeVariables = new[] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
public class GridCellTemplateInstance
{
    [ZendazoConstructor]
    public GridCellTemplateInstance(IScope scope)
    {
        Scope = scope; // has to be named Scope (see [ZendazoObject] above)
    }

    public Widget? Widget;
    public IScope? Scope;

    [ZendazoChildObject(Count = ChildCount.One)]
    public void AddChild(Widget w)
    {
        Widget = w;
    }
}
