/*
 * A browse list with a title, subtitle, image, hint and items, a Discard callback that does
 * nothing by default, and conversion to a ULoadResult of type List.
 */
using System;
using System.Collections.Generic;
using Base;
using Zalsabex.JSONExtensions;
using PribeNia;
using ICSharpCode.SharpZipLib.Zip;
using Eldelin.Broker;

namespace Zalsabex.Broker;

public class UList
{
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public Api.Image Image { get; set; }
    public UListHint? Hint { get; set; }
    public IList<UItem> Items { get; set; }
    internal Action Discard { get; set; }
    public ULoadResult ToResult()
    {
        return (ULoadResult)this;
    }

    public UList()
    {
        Items = new List<UItem>();
        Discard = () => { };
    }
    public UList(UItem item)
        : this()
    {
        Title = item.Title;
        Subtitle = item.Subtitle;
        Image = item.Image;
    }
}
