namespace Zalsabex.Client.Models {
    using Zendazo;

    
    /// <summary>
    /// Exposes [LoadedItems] to Broo
    /// </summary>
    [Zendazo.Extension(typeof(VirtualZenvenexAlbumBrowserGeneric))]
    [Zendazo.ExposeProperty("loaded_items_count","LoadedItemsCount")]
    [Zendazo.ExposeProperty("can_load_more","CanLoadMore")]
    [Zendazo.ExposeProperty("loaded_items","LoadedItems")]
    [Zendazo.ExposeMethod("trigger_load_more","TriggerLoadMore")]
    public static partial class brooexposure_VirtualZenvenexAlbumBrowserGeneric {
    }
}
