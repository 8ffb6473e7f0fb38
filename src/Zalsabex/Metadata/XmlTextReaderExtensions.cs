/*
 * Walks XML forward with an XmlTextReader. The helpers assert or seek a start element, step past a
 * matching end tag, skip empty elements, and read an element's trimmed text as a string, bool or
 * int.
 */
using System;
using System.Xml;

namespace Zalsabex.Metadata;

public static class XmlTextReaderExtensions
{
    public static void AssertStartElement(this XmlTextReader xr, string name)
    {
        if (!xr.IsStartElement())
        {
            throw new XmlException("reader is not positioned at a start element");
        }

        if (xr.Name != name)
        {
            throw new XmlException(
                "reader is not positioned at '"
                    + name
                    + "' element (positioned at '"
                    + xr.Name
                    + "')"
            );
        }
    }

    /// <summary>
    /// Skips sibling elements until it finds one with the given name, and throws on reaching
    /// anything that is not a start element, such as the parent's end tag.
    /// </summary>
    public static void MoveToStartElement(this XmlTextReader xr, string name)
    {
        while (xr.IsStartElement())
        {
            if (xr.Name == name)
            {
                return;
            }

            xr.Skip();
        }

        throw new XmlException("element '" + name + "' not found");
    }

    public static void MovePastEndElement(this XmlTextReader xr, string name)
    {
        // cursor should be on the end element
        if (xr.NodeType != XmlNodeType.EndElement)
        {
            throw new XmlException("reader is not positioned at an end element");
        }

        if (xr.Name != name)
        {
            throw new XmlException(
                "reader is not positioned at '"
                    + name
                    + "' element (positioned at '"
                    + xr.Name
                    + "')"
            );
        }

        xr.Read();
    }

    public static bool SkipIfEmpty(this XmlTextReader xr)
    {
        if (xr.IsEmptyElement)
        {
            // A true result tells the caller there are no children or end tag left to read.
            xr.Skip();
            return true;
        }

        return false;
    }

    public static string GetNodeText(this XmlTextReader xr)
    {
        // ReadElementString consumes the whole element and leaves the reader after it; text that
        // is empty or only whitespace becomes null.
        string value = xr.ReadElementString().Trim();

        return value.Length > 0 ? value : null;
    }

    public static bool GetNodeBool(this XmlTextReader xr)
    {
        string s = xr.GetNodeText();
        // Absent text and '0' are false; any other text, even 'false', is true.
        if (s == null || s == "0")
        {
            return false;
        }

        return true;
    }

    public static int GetNodeInt(this XmlTextReader xr)
    {
        string s = xr.GetNodeText();
        if (s == null)
        {
            // Empty text gives -1, and non-numeric text throws from int.Parse.
            return -1;
        }

        return int.Parse(s);
    }
}
