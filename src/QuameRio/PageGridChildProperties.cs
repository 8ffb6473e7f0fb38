/*
 * Groups a grid cell's context, scope and widget in public fields with no logic of its own.
 */
using Zendazo;
namespace QuameRio
{
    public class PageGridChildProperties
    {
        public PageGridCellItemCtx  ctx;
        public IScope               scope;
        public Widget               widget;

        public PageGridChildProperties()
        { }
    }
}
