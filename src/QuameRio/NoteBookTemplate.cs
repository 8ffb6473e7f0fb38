/*
 * Holds the widget and scope produced when a notebook item template is instantiated.
 * NoteBook.AddItemTemplate adds Widget as a child and binds "_notebookctx" in Scope.
 */
using Zendazo;
namespace QuameRio
{
    [ZendazoObject(ScopeVariables = new string[] { "_notebookctx" }, ScopingBehavior = ScopingBehavior.Scoped)]
    public class NoteBookTemplate
    {
        public Widget Widget;
        public IScope Scope;

        [ZendazoConstructor]
        public NoteBookTemplate(IScope scope)
        {
            Scope = scope;
        }

        // If several children are given, the last one is kept.
        [ZendazoChildObject(Count = ChildCount.OneOrMore)]
        public void AddChild(Widget c)
        {
            Widget = c;
        }
    }
}
