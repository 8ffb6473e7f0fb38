using Markdig.Syntax;

namespace Markdig.Renderers.Broo;

public class ListRenderer : BrooObjectRenderer<ListBlock>
{
    /// <summary>
    /// Numbering starts at 1 and counts only ListItemBlock children, whatever start number the
    /// source list used.
    /// </summary>
    protected override void Write(BrooRenderer renderer, ListBlock listBlock)
    {
        //ordered (1,2,3) or bulleted (•)
        var innerIndex = 1; 
        foreach (var b in listBlock)
        {
            if (b is ListItemBlock lib)
            {
                //List item block can contain paragraph inline rendered elements
                renderer.WriteListItem(lib, listBlock.IsOrdered, innerIndex);
                innerIndex++;
            }
            
        }
    }
}
