/*
 * Turns markdown or plain text into a BrooDocument, a list of typed chunks, each of which can
 * carry text and images. Markdown goes either through Markdig with a BrooRenderer or to a single
 * plain-text chunk. Raw text becomes one chunk with its links formatted and the rest escaped. The
 * nested exposure classes publish the document's chunks, its first text chunk, and each element's
 * type, text and images as properties, with the lists wrapped as ListDataSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using QuameRio;
using Markdig;
using Markdig.Renderers;

namespace Zalsabex.Client.Models;

public class MarkdownConverter
{
	/// <summary>
	/// writeLinks goes to the renderer; the cast assumes Markdig hands back the renderer's own
	/// BrooDocument result.
	/// </summary>
	public static BrooDocument ConvertMarkdownToBroo(string md, bool writeLinks = true)
	{
		var renderer = new BrooRenderer(writeLinks);
		return ((BrooDocument)Markdig.Markdown.Convert(md, renderer));
	}

	/// <summary>
	/// Markdig strips all markup here, so the whole input ends up in one "text" chunk with no
	/// images.
	/// </summary>
	public static BrooDocument ConvertMarkdownToPlainText(string md)
	{
		var text = new BrooElement
		{
			Type = "text",
			Text = Markdig.Markdown.ToPlainText(md)
		};
		return new BrooDocument
		{
			Chunks = { text }
		};
	}

	/// <summary>
	/// Unlike the markdown paths, the input is not parsed, only passed through link formatting and
	/// escaping with the "text_large_link" style.
	/// </summary>
	public static BrooDocument ConvertTextToBroo(string md)
	{
		BrooElement text;
		text = new BrooElement
		{
			Type = "text",
			Text = ServiceLinkHelper.FormatLinksAndEscapeText(md, "text_large_link")
		};
		return new BrooDocument
		{
			Chunks = { text }
		};
	}

	public class BrooDocument
	{
		public BrooElement FirstDisplayChunk
		{
			get
			{
				// Yields null when no chunk has type "text", including for an empty document.
				return Chunks.FirstOrDefault(delegate (BrooElement x)
				{
					return (x.Type == "text");
				});
			}
		}

		public List<BrooElement> Chunks = new List<BrooElement>();
	}

	public class BrooElement
	{
		public string Type
		{
			get;
			set;
		}

		public string Text
		{
			get;
			set;
		}

		public List<BrooImage> Images = new List<BrooImage>();
	}

	public class BrooImage
	{
		public string Caption
		{
			get;
			set;
		}

		public string Url
		{
			get;
			set;
		}
	}

	[Extension(typeof(MarkdownConverter.BrooDocument))]
	[ExposeProperty("first_display_chunk", "FirstDisplayChunk")]
	public static class brooexposure_MarkdownConverterBrooDocument
	{
		public static ListDataSource<MarkdownConverter.BrooElement> property_get_chunks(MarkdownConverter.BrooDocument bd)
		{
			return bd.Chunks.ToListDataSource();
		}
	}

	[Extension(typeof(MarkdownConverter.BrooElement))]
	[ExposeProperty("type", "Type")]
	[ExposeProperty("text", "Text")]
	public static class brooexposure_MarkdownConverterBrooElement
	{
		public static ListDataSource<MarkdownConverter.BrooImage> property_get_images(MarkdownConverter.BrooElement element)
		{
			return element.Images.ToListDataSource();
		}
	}
}
