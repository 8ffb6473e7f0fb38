/*
 * Binds Markdig's generic object renderer to BrooRenderer; ParagraphRenderer uses it to pass each
 * paragraph block to BrooRenderer.WriteParagraph, which builds a text chunk.
 */
using Markdig.Syntax.Inlines;
using Markdig.Syntax;

namespace Markdig.Renderers.Broo
{
    public abstract class BrooObjectRenderer<TObject> : MarkdownObjectRenderer<BrooRenderer, TObject>
        where TObject : MarkdownObject
    {
    }
}
namespace Markdig.Renderers.Broo
{
    public class ParagraphRenderer : BrooObjectRenderer<ParagraphBlock>
    {

        protected override void Write(BrooRenderer renderer, ParagraphBlock obj)
        {

            renderer.WriteParagraph(obj);
        }
    }   
}
