/*
 * The outcome of a load request. It carries a ULoadType tag plus, depending on the tag, a list,
 * message or error text, or an updated context.
 */
using System;
using System.Collections.Generic;
using PribeNia;
using ICSharpCode.SharpZipLib.Zip;
using Eldelin.Broker;

namespace Zalsabex.Broker;

public class ULoadResult
{
    public ULoadType Type { get; set; }

    public UList List { get; set; }
    public string Text { get; set; }
    public UContext UpdatedContext { get; set; }

    /// <summary>
    /// Each access builds a new instance, so a caller can set UpdatedContext on it without
    /// affecting other results.
    /// </summary>
    public static ULoadResult None { get { return new ULoadResult { Type = ULoadType.None }; } }
    public static ULoadResult Pop { get { return new ULoadResult { Type = ULoadType.Pop }; } }
    public static ULoadResult Reload { get { return new ULoadResult { Type = ULoadType.Reload }; } }
    public static ULoadResult PopReload { get { return new ULoadResult { Type = ULoadType.PopReload }; } }
    public static ULoadResult RemoveItem { get { return new ULoadResult { Type = ULoadType.RemoveItem }; } }

    public static ULoadResult Error(string text) { return new ULoadResult { Type = ULoadType.Error, Text = text }; }
    public static ULoadResult Message(string text) { return new ULoadResult { Type = ULoadType.Message, Text = text}; }

    /// <summary>
    /// Lets a load action return a UList directly; the result carries Type List.
    /// </summary>
    public static implicit operator ULoadResult(UList list) { return new ULoadResult { List = list, Type=ULoadType.List }; }
}
