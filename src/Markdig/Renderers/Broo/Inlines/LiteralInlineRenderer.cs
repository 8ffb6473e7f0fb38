using Markdig.Syntax.Inlines;

namespace Markdig.Renderers.Broo.Inlines;

/// <summary>
/// A Broo text renderer for a <see cref="LiteralInline"/>.
/// </summary>
/// <seealso cref="BrooObjectRenderer{LiteralInline}" />
public class LiteralInlineRenderer : BrooObjectRenderer<LiteralInline>
{
    protected override void Write(BrooRenderer renderer, LiteralInline obj)
    {
        // Opening brackets are escaped so literal text cannot be read as the "[s:...]" and
        // "[r:...]" markup written for links.
        renderer.WriteText(obj.Content.ToString()
            .Replace("[", @"\[")); // replace square bracket open with escape  character
    }
}
