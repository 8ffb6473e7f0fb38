/// <summary>
/// Makes a Zalsabex.Client.DropsDeckCard readable and observable from the Zendazo runtime. Each
/// getter casts obj to the card, reads one property_ member at call time and wraps it with
/// binding.MakeDynamic. There are no setters or method lookups, so the runtime can only read cards.
/// subscribe and unsubscribe attach the binding's Handler1 to the card's own Changed event, which
/// is separate from the list data source's Changed event.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_DropsDeckCard
{
    public static Zendazo.Runtime.Value
    property_get_in_listen_later(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // A non-card obj throws InvalidCastException at the cast, and a null obj throws
        // NullReferenceException at the member access, both before MakeDynamic runs.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_in_listen_later);
    }

    public static Zendazo.Runtime.Value
    property_get_listen_later_ready(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_listen_later_ready);
    }

    public static Zendazo.Runtime.Value
    property_get_album_known(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_album_known);
    }

    public static Zendazo.Runtime.Value
    property_get_track_id(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // The track id is passed on as read, with no conversion; the runtime receives whatever
        // type property_track_id has, boxed if it is a value type.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_track_id);
    }

    public static Zendazo.Runtime.Value
    property_get_track(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // A null track is handed to MakeDynamic like any other value; no null check is made here.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_track);
    }

    public static Zendazo.Runtime.Value
    property_get_album(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_album);
    }

    public static Zendazo.Runtime.Value
    property_get_face(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_face);
    }

    public static Zendazo.Runtime.Value
    property_get_background_top(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_background_top);
    }

    public static Zendazo.Runtime.Value
    property_get_clip_ms(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // property_clip_ms is forwarded as is; this adapter applies no unit conversion or bounds
        // to it.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_clip_ms);
    }

    public static Zendazo.Runtime.Value
    property_get_sharer(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_sharer);
    }

    public static Zendazo.Runtime.Value
    property_get_album_title(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_album_title);
    }

    public static Zendazo.Runtime.Value
    property_get_subtitle(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_subtitle);
    }

    public static Zendazo.Runtime.Value
    property_get_track_title(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_track_title);
    }

    public static Zendazo.Runtime.Value
    property_get_text_known(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        // This shares its name with DropsDeck's text_known getter but reads the card's own member,
        // not the deck's.
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_text_known);
    }

    public static Zendazo.Runtime.Value
    property_get_drop_id(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_drop_id);
    }

    public static Zendazo.Runtime.Value
    property_get_image(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        return binding.MakeDynamic((object)((Zalsabex.Client.DropsDeckCard)obj).property_image);
    }

    /// <summary>
    /// Binds the object-typed Handler1 to Action&lt;DropsDeckCard&gt; with binding as its target.
    /// The list adapter's subscribe attaches only to the list's Changed event, so each card needs
    /// its own call here before its Changed reaches Handler1. Calling this twice for one binding
    /// and card adds two handlers.
    /// </summary>
    public static void
    subscribe(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        ((Zalsabex.Client.DropsDeckCard)obj).Changed += (System.Action<Zalsabex.Client.DropsDeckCard>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.DropsDeckCard>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
    }

    /// <summary>
    /// Removal relies on delegate equality of target and method, so this must get the same binding
    /// used in subscribe. Each call removes one handler, and a card that was never subscribed is
    /// left as it was.
    /// </summary>
    public static void
    unsubscribe(Zendazo.Runtime.Binding binding, System.Object obj)
    {
        ((Zalsabex.Client.DropsDeckCard)obj).Changed -= (System.Action<Zalsabex.Client.DropsDeckCard>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.DropsDeckCard>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Object)}, null));
    }
}
