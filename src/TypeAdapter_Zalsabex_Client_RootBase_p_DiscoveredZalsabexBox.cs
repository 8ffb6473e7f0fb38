/*
 * Exposes seven read-only facts about a discovered box to the script binding: its network address,
 * web port, identity, version and whether internet discovery found it. Each getter casts the
 * untyped instance to the nested DiscoveredZalsabexBox type and returns the member wrapped by
 * binding.MakeDynamic. There are no setters, so scripts can read a discovered box but not change
 * it.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_RootBase_p_DiscoveredZalsabexBox
{
    public static Value property_get_is_internet_discovery (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_is_internet_discovery);
    }

    public static Value property_get_serial (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_serial);
    }

    public static Value property_get_model (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_model);
    }

    public static Value property_get_vendor (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_vendor);
    }

    public static Value property_get_version (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_version);
    }

    /// <summary>
    /// The port is passed on as stored, with no range check and no link to the ip member.
    /// </summary>
    public static Value property_get_web_port (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_web_port);
    }

    public static Value property_get_ip (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.RootBase.DiscoveredZalsabexBox)(arg__)).property_ip);
    }
}
