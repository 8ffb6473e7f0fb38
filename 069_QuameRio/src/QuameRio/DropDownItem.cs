using Zendazo;
namespace QuameRio;

/// <summary>
/// An item declared in markup; the drop-down marks it explicit when it is added.
/// </summary>
[BrooObject]
public class DropDownItem : DropDownItemBase
{
    [BrooConstructor]
    public DropDownItem(LoadContext loadcontext)
        : base(loadcontext)
    {
    }
}
