/*
 * Passes each heading to WriteHeader with a type built from its level, e.g. level 2 gives "h2".
 */
namespace Markdig.Renderers.Broo;

public class HeadingRenderer : BrooObjectRenderer<Syntax.HeadingBlock>
{
    protected override void Write(BrooRenderer renderer, Syntax.HeadingBlock obj)
    {
        var level = $"h{obj.Level}";
        renderer.WriteHeader(obj, level);
    }
}
