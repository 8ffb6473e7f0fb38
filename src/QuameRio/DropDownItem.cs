/*
 * An explicitly declared drop-down item, adding only a loader-visible constructor to the item
 * base.
 */
using Zendazo;
namespace QuameRio;

[ZendazoObject]
public class DropDownItem : DropDownItemBase
{
    [ZendazoConstructor]
    public DropDownItem(LoadContext loadcontext)
        : base(loadcontext)
    {
    }
}
