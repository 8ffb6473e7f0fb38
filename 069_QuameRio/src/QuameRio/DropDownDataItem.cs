using Zendazo;
namespace QuameRio;

/// <summary>
/// Exposes "ctx" to the item's children; the drop-down assigns it right after instantiation.
/// </summary>
[BrooObject(ScopeVariables = new[] { "ctx" }, ScopingBehavior = ScopingBehavior.ScopeChildren)]
public class DropDownDataItem : DropDownItemBase
{
    public IScope Scope;

    DropDownDataItemCtx? _ctx; 
    public DropDownDataItemCtx? ctx
    {
        get { return _ctx; }
        set
        {
            _ctx = value;
            // Publishing the context into the scope on every assignment keeps child bindings
            // pointed at the current context.
            Scope.Set("ctx", _ctx);
        }
    }

    [BrooConstructor]
    public DropDownDataItem(LoadContext loadcontext, IScope scope) // has to be named Scope (see [BrooObject] above)
        : base(loadcontext)
    {
        Scope = scope;
    }
}
