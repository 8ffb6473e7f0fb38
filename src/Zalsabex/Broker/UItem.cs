/*
 * Describes one browse entry: its display text, image, hint, optional input prompt and an internal
 * load callback. UArgs holds the arguments passed when loading and compares by input text and
 * zone.
 */
using System;
using Base;
using Zalsabex.Concurrency;
using PribeNia;
using ICSharpCode.SharpZipLib.Zip;
using Eldelin.Broker;

namespace Zalsabex.Broker;

public class UItem
{
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public Api.Image Image { get; set; }
    public UItemHint? Hint { get; set; }
    internal ULoadAction Load { get; set; }
    public UInputPrompt InputPrompt { get; set; }

    public UItem()
    {
        // The default load reports ULoadResult.None through the callback, so opening an item with
        // no action set does nothing.
        Load = (cx, item, args, cb_result) => cb_result(ULoadResult.None);
    }

    public override string ToString()
    {
        return string.Format("UItem[Title='{0}' Subtitle='{1}']", Title, Subtitle);
    }
}

public class UInputPrompt
{
    public string Prompt { get; set; }
    public string Action { get; set; }
}

public class UArgs
{
    public string InputText;
    public Sooid? ZoneId;

    public override int GetHashCode()
    {
        // A null text hashes as "" and a missing zone as Sooid.Empty. A null and an empty
        // InputText therefore hash alike, but Equals still tells them apart.
        return (InputText ?? "").GetHashCode() ^ (ZoneId ?? Sooid.Empty).GetHashCode();
    }
    public override bool Equals(object o)
    {
        var x = o as UArgs;
        if (x != null)
        {
            if (x.InputText == InputText)
            {
                // The XOR is true when exactly one side has a zone, which makes the two unequal.
                if (x.ZoneId == null ^ ZoneId == null)
                    return false;

                if (x.ZoneId == null)
                    return true;

                return x.ZoneId.Value == ZoneId.Value;
            }
        }

        return false;
    }
}
