/*
 * Walks a Markdig syntax tree and collects it into a BrooDocument of typed chunks. The registered
 * object renderers call back into the Write methods, which append to one shared StringBuilder.
 * FinishChunk then stores that text in the current BrooElement and starts a fresh one, so each
 * heading, paragraph and list item becomes its own chunk. Images found in links are buffered and
 * attached to the last "text" chunk when a heading starts or rendering ends.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Markdig.Renderers.Broo;
using Markdig.Syntax;
using Markdig.Syntax.Inlines;
using static Zalsabex.Client.Models.MarkdownConverter;


namespace Markdig.Renderers;

public class BrooRenderer : RendererBase
{
    private BrooDocument _currentDocument { get; }
    private BrooElement _currentChunk;     
    private StringBuilder _currentChunkBuilder { get; } = new();
    /// <summary>
    /// Running index for link regions inside the current chunk, reset to 0 whenever a chunk is
    /// finished; two links in one paragraph get 0 and 1.
    /// </summary>
    private int _currentChunkLinkRegion { get; set; } = 0;
    private bool _writeLinks;
    

    /// <summary>
    /// Images waiting to be attached; they reach a chunk only at the next heading or at the end of
    /// Render.
    /// </summary>
    private List<BrooImage> _images = new();


    public BrooRenderer(bool writeLinks = true)
    {
        _currentDocument = new BrooDocument();
        _currentChunkBuilder = new StringBuilder();
        _currentChunk = new BrooElement();
        _writeLinks = writeLinks;
        // Default block renderers
        ObjectRenderers.Add(new HeadingRenderer());
        ObjectRenderers.Add(new ParagraphRenderer());
        ObjectRenderers.Add(new Markdig.Renderers.Broo.ListRenderer());
        // Default inline renderers
        ObjectRenderers.Add(new Markdig.Renderers.Broo.Inlines.LinkInlineRenderer());
        ObjectRenderers.Add(new Markdig.Renderers.Broo.Inlines.LiteralInlineRenderer());
        ObjectRenderers.Add(new  Markdig.Renderers.Broo.Inlines.LineBreakInlineRenderer());
    }

    public void FinishChunk()
    {
        if (string.IsNullOrWhiteSpace(_currentChunkBuilder.ToString()))
            return;

        _currentChunk.Text = _currentChunkBuilder.ToString();
        _currentDocument.Chunks.Add(_currentChunk);
        _currentChunkBuilder.Clear();
        _currentChunkLinkRegion = 0;
        _currentChunk = new BrooElement();
    }

    public override object Render(MarkdownObject markdownObject)
    {
        Write(markdownObject);
        if (_currentChunkBuilder.Length > 0)
            FinishChunk();
        if (_images.Count > 0)
        {
            // Pending images go to the last chunk typed "text", not to the current one; if no such
            // chunk exists the null-conditional call adds them nowhere, but the list is still
            // cleared.
            _currentDocument.Chunks.LastOrDefault(x=>x.Type=="text")?.Images.AddRange(_images);
            _images.Clear();
        }
        
        return _currentDocument;
    }

    public void WriteHeader(HeadingBlock hb, string level)
    {
        // Pass images to the current chunk
        if (_images.Count > 0)
        {
            _currentDocument.Chunks.LastOrDefault(x=>x.Type=="text")?.Images.AddRange(_images);
            _images.Clear();
        }
        _currentChunk.Type = level;
        WriteLeafInline(hb);
        FinishChunk();
    }

    public void AddImage(BrooImage image)
    {
        _images.Add(image);
    }

    public void WriteParagraph(ParagraphBlock pb)
    {
        if ( pb.Span.IsEmpty)
            return ;
        //dont convert empty pararaphs
        
        _currentChunk.Type = "text";
        WriteLeafInline(pb);
        FinishChunk();
    }

    public void WriteLink(LinkInline link)
    {
       
        //embedded images converter inside paragraphs (non brooImages)
        if (link is {IsImage:true, Url:not null})
        {
            if (_writeLinks)
            {
                StringBuilder captionSB = new StringBuilder();
                Inline child = link.FirstChild;
                captionSB.Append(child?.ToString());
                while (child?.NextSibling != null)
                {
                    child = child.NextSibling;
                    captionSB.Append(child.ToString());
                }

                BrooImage image = new BrooImage()
                {
                    Url = link.Url,
                    Caption = captionSB.ToString()
                };
                AddImage(image);
            }
        }
        
            //brooText links - let a renderer have it
            //write text links only if allowed
        else if (link.Title != null && link.Url != null)
        {
            if (_writeLinks)// allow writing links
            {
                // The first link in a chunk opens with [s:text_large_link][r:0:URL]; the child
                // text follows, then the closing [/][/].
                var linkSelector = $"[s:text_large_link][r:{_currentChunkLinkRegion}:{link.Url}]";
                WriteText(linkSelector); // start link
                WriteChildren(link);
                WriteText("[/][/]"); // end link
                _currentChunkLinkRegion++;
            }
            else
            {
                //we just need the literal text as disallowing writing images and links
                WriteChildren(link);
            }
        }
    }

    //Convert all inlines for text
    public void WriteLeafInline(LeafBlock leafBlock)
    {
        Inline inline = leafBlock.Inline;
        while (inline != null)
        {
            Write(inline);
            inline = inline.NextSibling;
        }
    }

    public void WriteText(string s)
    {
        _currentChunkBuilder.Append(s);
    }

    public void WriteListItem(ListItemBlock lib, bool isOrdered, int index)
    {
        _currentChunk.Type = "text";
        // Each list item becomes its own chunk, prefixed " 1. ", " 2. " and so on when ordered, or
        // " • " otherwise; only the item's paragraph children are written.
        string iString = isOrdered ? $" {index}. " : " • ";
        _currentChunkBuilder.Append(iString);
        foreach (var b in lib)
        {
            if(b is ParagraphBlock pb)
                WriteLeafInline(pb);
        }
        FinishChunk();
    }
}
