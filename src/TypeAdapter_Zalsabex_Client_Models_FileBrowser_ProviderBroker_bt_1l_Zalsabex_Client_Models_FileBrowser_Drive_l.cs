/*
 * subscribe and unsubscribe both have empty bodies, so a binding gets no change notifications from
 * this ProviderBroker of Drive and has nothing to detach.
 */
using Zendazo.Runtime;
using QuameRio;
using Zalsabex.Client.Models.FileBrowser;
public static class TypeAdapter_Zalsabex_Client_Models_FileBrowser_ProviderBroker_bt_1l_Zalsabex_Client_Models_FileBrowser_Drive_l
{
    public static void subscribe(Binding binding, object boxedThis)
    {
    }
    public static void unsubscribe(Binding binding, object boxedThis)
    {
    }
}
