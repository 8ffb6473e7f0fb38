/*
 * A drop-down item generated from the dataitem template, whose context is published to its scope
 * as ctx for template expressions. Assigning ctx writes straight into Scope, so it works only
 * after construction has stored the scope.
 */
using Zendazo;
namespace QuameRio;

[ZendazoObject(ScopeVariables = new[] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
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
            Scope.Set("ctx", _ctx);
        }
    }

    [ZendazoConstructor]
    public DropDownDataItem(LoadContext loadcontext, IScope scope) // has to be named Scope (see [ZendazoObject] above)
        : base(loadcontext)
    {
        Scope = scope;
    }
}
