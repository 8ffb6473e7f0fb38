/*
 * Passes each link or image inline to BrooRenderer.WriteLink, which decides what gets written.
 */
using Markdig.Syntax.Inlines;

namespace Markdig.Renderers.Broo.Inlines;

public class LinkInlineRenderer : BrooObjectRenderer<LinkInline>
{
    protected override void Write(BrooRenderer renderer, LinkInline link)
    {
        renderer.WriteLink(link);
    }
}
