/*
 * Writes line breaks into the current chunk: a hard break as a newline, a soft break as a space
 * plus a newline.
 */
using Markdig.Syntax.Inlines;


namespace Markdig.Renderers.Broo.Inlines;

public class LineBreakInlineRenderer : BrooObjectRenderer<LineBreakInline>
{
    protected override void Write(BrooRenderer renderer, LineBreakInline obj)
    {
        if (obj.IsHard)
        {
            //rendered LineBreaks
            renderer.WriteText("\n");
        }
        else
        {
            //Source LineBreaks
            renderer.WriteText(" \n");
        }
    }
}
