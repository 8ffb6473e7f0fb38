/*
 * Exposes seven position, size, stacking and appearance values of a card pose to the script
 * binding as read-only properties. Each getter casts the untyped instance back to the pose view
 * and wraps the member's value with binding.MakeDynamic. A target of another type throws
 * InvalidCastException, and no adapter here writes these values.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Client_Models_EssentialsCardPoseView
{
    /// <summary>
    /// z is passed through as stored. No conversion or range check is applied to it, or to opacity
    /// and brightness.
    /// </summary>
    public static Value property_get_z (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).z);
    }

    public static Value property_get_opacity (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).opacity);
    }

    public static Value property_get_brightness (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).brightness);
    }

    public static Value property_get_height (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).height);
    }

    public static Value property_get_width (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).width);
    }

    public static Value property_get_top (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).top);
    }

    public static Value property_get_left (Binding binding, object arg__)
    {
        return binding.MakeDynamic (((Zalsabex.Client.Models.EssentialsCardPoseView)(arg__)).left);
    }
}
