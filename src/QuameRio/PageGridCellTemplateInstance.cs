/*
 * Holds the widget and scope created when a page grid cell template is instantiated. The scope
 * carries the "ctx" variable.
 */
using Zendazo;
namespace QuameRio
{
    [ZendazoObject(ScopeVariables = new string[] { "ctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
    public class PageGridCellTemplateInstance
    {
        public Widget Widget;
        public IScope Scope;

        [ZendazoConstructor]
        public PageGridCellTemplateInstance(IScope scope)
        {
            Scope = scope;
        }

        // With several children, only the last widget is kept.
        [ZendazoChildObject(Count = ChildCount.OneOrMore)]
        public void AddChild(Widget w)
        {
            Widget = w;
        }
    }
}
