/*
 * Groups a grid child's context, scope and widget so they can be kept together per cell.
 */
using Zendazo;
namespace QuameRio;

public class GridChildProperties
{
    public GridCellItemCtx? ctx;
    public IScope? scope;
    public Widget? widget;
}
