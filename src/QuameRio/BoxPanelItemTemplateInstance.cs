/*
 * Holds one instantiated item template of a box panel: the scope it was built in, its child widget
 * and that child's raw layout properties. AddChild stores the widget together with its margin,
 * gravity, size, grow and shrink.
 */
using System;
using Zendazo;

namespace QuameRio
{
    [ZendazoObject(ScopeVariables = new[] { "ctx" }, ScopingBehavior = ScopingBehavior.Unscoped)]
    public class BoxPanelItemTemplateInstance
    {
        // This stays null until AddChild runs, which may happen zero or more times.
        public Widget Widget;
        public IScope Scope;
        public BoxPanelItemCtx ctx;
        // These fields keep the child properties untyped, exactly as passed in.
        public object Margin;
        public object Gravity;
        public object Size;
        public object Grow;
        public object Shrink;

        [ZendazoConstructor()]
        public BoxPanelItemTemplateInstance(IScope scope)
        {
            Scope = scope;
        }

        [ZendazoChildObject(Count = ChildCount.ZeroOrMore)]
        public void AddChild(Widget c,
            [BrooChildProperty("margin", Type = typeof(Padding))] object margin,
            [BrooChildProperty("gravity", Type = typeof(string))] object gravity,
            [BrooChildProperty("size", Type = typeof(NullSize))] object size,
            [BrooChildProperty("grow", Type = typeof(double?))] object grow,
            [BrooChildProperty("shrink", Type = typeof(double?))] object shrink)
        {
            // Each call overwrites the previous widget and properties, so with several children
            // only the last one is kept.
            c.EnsureSelfNode();
            Widget = c;
            this.Margin = margin;
            this.Gravity = gravity;
            this.Size = size;
            this.Grow = grow;
            this.Shrink = shrink;
        }
    }
}
