/*
 * Declares UI item and list hints and the kinds of load result. It also declares a load action
 * that delivers a ULoadResult through a result callback.
 */
using Zalsabex.Broker;
namespace Eldelin.Broker {

public enum UItemHint
{
    ActionList,
    Action,
    List,
    Header
}

public enum UListHint
{
    ActionList
}

public enum ULoadType
{
    None,
    List,
    Pop,
    Reload,
    PopReload,
    Error,
    Message,
    RemoveItem
}

public delegate void ULoadAction(UContext cx, UItem item, UArgs args, Base.ResultCallback<ULoadResult> cb_result);

}
