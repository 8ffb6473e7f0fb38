/*
 * Exposes members of QuameRio UI types to a Zendazo.Runtime Binding through one static adapter
 * class per concrete type. Property getters cast the untyped object to the adapter's type, read a
 * property_ member, and pass it to Binding.MakeDynamic so the caller gets a Value. Only the Widget
 * adapter defines setters, and each one coerces the incoming Value to bool before assigning it.
 * Methods named method_ or constmethod_ invoke nothing: they return a one-element MethodBase array
 * found by reflection, describing the target instance method. The subscribe and unsubscribe pairs
 * attach change notification, either by wiring a Binding instance method into a list data source's
 * Changed event or by handing the binding's _cx to Widget.Subscribe. These classes keep no state,
 * so every call repeats its cast and its reflection lookup.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;

/// <summary>
/// Adapter for QuameRio.DropDownItemBase: fourteen read-only property getters plus one reflected
/// action method.
/// </summary>
public static class TypeAdapter_QuameRio_DropDownItemBase {
    /// <summary>
    /// Every getter here follows one pattern: cast o, read the property_ member, wrap it with
    /// t.MakeDynamic. If o is not a DropDownItemBase, the cast throws InvalidCastException before
    /// anything is read.
    /// </summary>
    public static Value property_get_has_action(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_has_action); }
    public static Value property_get_automationid(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_automationid); }
    public static Value property_get_is_selected_item(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_is_selected_item); }
    public static Value property_get_selected(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_selected); }
    public static Value property_get_is_checked_item(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_is_checked_item); }
    public static Value property_get_checked(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_checked); }
    public static Value property_get_sensitive(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_sensitive); }
    public static Value property_get_visible(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_visible); }
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_data); }
    public static Value property_get_stylerefs(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_stylerefs); }
    public static Value property_get_language(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_language); }
    public static Value property_get_text(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_text); }
    public static Value property_get_random(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_random); }
    public static Value property_get_allcaps(Binding t, object o) { return t.MakeDynamic(((QuameRio.DropDownItemBase)o).property_allcaps); }
    /// <summary>
    /// The empty Type array makes GetMethod match only a parameterless method_run_action. NonPublic
    /// is included, so a private or internal method is found too. When nothing matches, GetMethod
    /// returns null and the array holds that null.
    /// </summary>
    public static MethodBase[] method_run_action() { return new MethodBase[]{ typeof(QuameRio.DropDownItemBase).GetMethod("method_run_action", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{}, null) }; }
}
/// <summary>
/// Adapter for QuameRio.Dialog: three getters for the footer buttons and title links, and no
/// methods or subscription.
/// </summary>
public static class TypeAdapter_QuameRio_Dialog {
    public static Value property_get_left_footer_button(Binding t, object o) { return t.MakeDynamic(((QuameRio.Dialog)o).property_left_footer_button); }
    public static Value property_get_right_footer_buttons(Binding t, object o) { return t.MakeDynamic(((QuameRio.Dialog)o).property_right_footer_buttons); }
    public static Value property_get_title_links(Binding t, object o) { return t.MakeDynamic(((QuameRio.Dialog)o).property_title_links); }
}
/// <summary>
/// Adapter for ListDataSource&lt;DialogRightFooterButton&gt;: element count, index lookup, indexed
/// read, and Changed subscription. The DialogTitleLink and ButtonBarButtonBase adapters below have
/// exactly the same shape, with only the element type changed.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_QuameRio_DialogRightFooterButton_l {
    public static Value property_get_count(Binding t, object o) { return t.MakeDynamic(((QuameRio.ListDataSource<QuameRio.DialogRightFooterButton>)o).property_count); }
    /// <summary>
    /// Looks up the method named constmethod_index_of, not method_index_of, so both adapter entries
    /// resolve to the same reflected method.
    /// </summary>
    public static MethodBase[] method_index_of() { return new MethodBase[]{ typeof(QuameRio.ListDataSource<QuameRio.DialogRightFooterButton>).GetMethod("constmethod_index_of", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.DialogRightFooterButton)}, null) }; }
    /// <summary>
    /// The parameter list must be exactly DialogRightFooterButton. GetMethod is given no custom
    /// binder, so an overload taking a base type of the element would not be chosen here.
    /// </summary>
    public static MethodBase[] constmethod_index_of() { return new MethodBase[]{ typeof(QuameRio.ListDataSource<QuameRio.DialogRightFooterButton>).GetMethod("constmethod_index_of", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.DialogRightFooterButton)}, null) }; }
    /// <summary>
    /// Coerces v1 to int, reads that element, and wraps the result. For example, a Value holding 2
    /// becomes int 2, and the element returned by subscript_get(2) is passed to MakeDynamic. No
    /// bounds check happens here, so an out-of-range index reaches ListDataSource.subscript_get
    /// unchanged.
    /// </summary>
    public static Value subscript_get(Binding t, object o, Value v1) { return t.MakeDynamic(((QuameRio.ListDataSource<QuameRio.DialogRightFooterButton>)o).subscript_get((int)t.CoerceValue(v1, typeof(int)))); }
    /// <summary>
    /// Builds a DataSourceChangedDelegate bound to the Binding instance t. Its target is Binding's
    /// instance method Handler1 taking one object, looked up with NonPublic so a private handler
    /// qualifies. If Handler1 is not found, CreateDelegate receives null and throws. Each call adds
    /// one more handler, so subscribing twice delivers every change twice.
    /// </summary>
    public static void subscribe(Binding t, object o) { ((QuameRio.ListDataSource<QuameRio.DialogRightFooterButton>)o).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), t, typeof(Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null)); }
    /// <summary>
    /// Creates a fresh delegate with the same target and method rather than reusing the one added
    /// in subscribe. This works because .NET delegates compare equal when target and method match,
    /// so the -= removes the earlier subscription.
    /// </summary>
    public static void unsubscribe(Binding t, object o) { ((QuameRio.ListDataSource<QuameRio.DialogRightFooterButton>)o).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), t, typeof(Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null)); }
}
/// <summary>
/// Same list adapter as the right-footer-button one, for ListDataSource&lt;DialogTitleLink&gt;.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_QuameRio_DialogTitleLink_l {
    public static Value property_get_count(Binding t, object o) { return t.MakeDynamic(((QuameRio.ListDataSource<QuameRio.DialogTitleLink>)o).property_count); }
    /// <summary>
    /// Like its right-footer counterpart, this resolves constmethod_index_of, so both names reach
    /// one method taking a DialogTitleLink.
    /// </summary>
    public static MethodBase[] method_index_of() { return new MethodBase[]{ typeof(QuameRio.ListDataSource<QuameRio.DialogTitleLink>).GetMethod("constmethod_index_of", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.DialogTitleLink)}, null) }; }
    public static MethodBase[] constmethod_index_of() { return new MethodBase[]{ typeof(QuameRio.ListDataSource<QuameRio.DialogTitleLink>).GetMethod("constmethod_index_of", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.DialogTitleLink)}, null) }; }
    /// <summary>
    /// The Value is coerced to int, then the element at that index is wrapped with MakeDynamic.
    /// </summary>
    public static Value subscript_get(Binding t, object o, Value v1) { return t.MakeDynamic(((QuameRio.ListDataSource<QuameRio.DialogTitleLink>)o).subscript_get((int)t.CoerceValue(v1, typeof(int)))); }
    /// <summary>
    /// The subscription targets Binding.Handler1(object) on t, just as the other list adapters do.
    /// Unsubscribe needs the same t to match it.
    /// </summary>
    public static void subscribe(Binding t, object o) { ((QuameRio.ListDataSource<QuameRio.DialogTitleLink>)o).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), t, typeof(Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null)); }
    public static void unsubscribe(Binding t, object o) { ((QuameRio.ListDataSource<QuameRio.DialogTitleLink>)o).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), t, typeof(Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null)); }
}
/// <summary>
/// Adapter for QuameRio.DialogButtonBase: five read-only getters and one reflected click method.
/// </summary>
public static class TypeAdapter_QuameRio_DialogButtonBase {
    public static Value property_get_analyticsid(Binding t, object o) { return t.MakeDynamic(((QuameRio.DialogButtonBase)o).property_analyticsid); }
    public static Value property_get_automationid(Binding t, object o) { return t.MakeDynamic(((QuameRio.DialogButtonBase)o).property_automationid); }
    public static Value property_get_sensitive(Binding t, object o) { return t.MakeDynamic(((QuameRio.DialogButtonBase)o).property_sensitive); }
    public static Value property_get_visible(Binding t, object o) { return t.MakeDynamic(((QuameRio.DialogButtonBase)o).property_visible); }
    public static Value property_get_text(Binding t, object o) { return t.MakeDynamic(((QuameRio.DialogButtonBase)o).property_text); }
    /// <summary>
    /// Resolves only a parameterless method_fire_click. The method name lookup is case-sensitive
    /// because IgnoreCase is not among the flags.
    /// </summary>
    public static MethodBase[] method_fire_click() { return new MethodBase[]{ typeof(QuameRio.DialogButtonBase).GetMethod("method_fire_click", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{}, null) }; }
}
/// <summary>
/// Adapter for QuameRio.WindowWidget: two getters and three reflected methods. Location is readable
/// here but can only be changed through method_set_location.
/// </summary>
public static class TypeAdapter_QuameRio_WindowWidget {
    public static Value property_get_transparent(Binding t, object o) { return t.MakeDynamic(((QuameRio.WindowWidget)o).property_transparent); }
    public static Value property_get_location(Binding t, object o) { return t.MakeDynamic(((QuameRio.WindowWidget)o).property_location); }
    public static MethodBase[] method_bring_to_front() { return new MethodBase[]{ typeof(QuameRio.WindowWidget).GetMethod("method_bring_to_front", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{}, null) }; }
    /// <summary>
    /// The lookup string keeps its trailing underscore and must match the member name exactly.
    /// Parameters must be exactly Widget, string and bool, in that order.
    /// </summary>
    public static MethodBase[] method_show_near_() { return new MethodBase[]{ typeof(QuameRio.WindowWidget).GetMethod("method_show_near_", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.Widget), typeof(string), typeof(bool)}, null) }; }
    /// <summary>
    /// Matches only a method taking two float parameters. An overload taking double or int would
    /// not be returned.
    /// </summary>
    public static MethodBase[] method_set_location() { return new MethodBase[]{ typeof(QuameRio.WindowWidget).GetMethod("method_set_location", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(float), typeof(float)}, null) }; }
}
/// <summary>
/// Adapter for QuameRio.StackPanelBase, which exposes only its data property.
/// </summary>
public static class TypeAdapter_QuameRio_StackPanelBase {
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.StackPanelBase)o).property_data); }
}
/// <summary>
/// Adapter for QuameRio.ComponentFactory, which exposes only a reflected factory method.
/// </summary>
public static class TypeAdapter_QuameRio_ComponentFactory {
    /// <summary>
    /// Resolves a parameterless method_create instance method. That means a factory instance is
    /// needed to invoke it, not just the type.
    /// </summary>
    public static MethodBase[] method_create() { return new MethodBase[]{ typeof(QuameRio.ComponentFactory).GetMethod("method_create", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{}, null) }; }
}
/// <summary>
/// Adapter for QuameRio.Component: read-only access to its methods, widget and name members.
/// </summary>
public static class TypeAdapter_QuameRio_Component {
    public static Value property_get_methods(Binding t, object o) { return t.MakeDynamic(((QuameRio.Component)o).property_methods); }
    public static Value property_get_widget(Binding t, object o) { return t.MakeDynamic(((QuameRio.Component)o).property_widget); }
    public static Value property_get_name(Binding t, object o) { return t.MakeDynamic(((QuameRio.Component)o).property_name); }
}
/// <summary>
/// Adapter for QuameRio.ButtonBarDataButtonCtx: its data and its parent, both read-only.
/// </summary>
public static class TypeAdapter_QuameRio_ButtonBarDataButtonCtx {
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarDataButtonCtx)o).property_data); }
    public static Value property_get_parent(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarDataButtonCtx)o).property_parent); }
}
/// <summary>
/// Exposes the data member of the event-args type nested in ButtonBar.
/// </summary>
public static class TypeAdapter_QuameRio_ButtonBar_p_buttonbareventargs {
    /// <summary>
    /// The nested event-args type is cast through its full nested path
    /// QuameRio.ButtonBar.buttonbareventargs.
    /// </summary>
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBar.buttonbareventargs)o).property_data); }
}
/// <summary>
/// Adapter for QuameRio.ButtonBar: the button collection, the current selection, and a reflected
/// selection method.
/// </summary>
public static class TypeAdapter_QuameRio_ButtonBar {
    public static Value property_get_buttons(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBar)o).property_buttons); }
    public static Value property_get_selected_button(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBar)o).property_selected_button); }
    /// <summary>
    /// The single parameter must be exactly ButtonBarButtonBase. A method declared with a derived
    /// button type would not match this lookup.
    /// </summary>
    public static MethodBase[] method_on_select_button() { return new MethodBase[]{ typeof(QuameRio.ButtonBar).GetMethod("method_on_select_button", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.ButtonBarButtonBase)}, null) }; }
}
/// <summary>
/// List adapter for ListDataSource&lt;ButtonBarButtonBase&gt;, following the same rules as the two
/// dialog list adapters above.
/// </summary>
public static class TypeAdapter_QuameRio_ListDataSource_bt_1l_QuameRio_ButtonBarButtonBase_l {
    public static Value property_get_count(Binding t, object o) { return t.MakeDynamic(((QuameRio.ListDataSource<QuameRio.ButtonBarButtonBase>)o).property_count); }
    /// <summary>
    /// This entry also resolves constmethod_index_of, so method_index_of and constmethod_index_of
    /// return the same method.
    /// </summary>
    public static MethodBase[] method_index_of() { return new MethodBase[]{ typeof(QuameRio.ListDataSource<QuameRio.ButtonBarButtonBase>).GetMethod("constmethod_index_of", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.ButtonBarButtonBase)}, null) }; }
    public static MethodBase[] constmethod_index_of() { return new MethodBase[]{ typeof(QuameRio.ListDataSource<QuameRio.ButtonBarButtonBase>).GetMethod("constmethod_index_of", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.ButtonBarButtonBase)}, null) }; }
    /// <summary>
    /// Index coercion and wrapping work the same as in the other list adapters: coerce to int,
    /// read, MakeDynamic.
    /// </summary>
    public static Value subscript_get(Binding t, object o, Value v1) { return t.MakeDynamic(((QuameRio.ListDataSource<QuameRio.ButtonBarButtonBase>)o).subscript_get((int)t.CoerceValue(v1, typeof(int)))); }
    /// <summary>
    /// Each subscribe adds a Handler1 delegate bound to t, so repeated calls stack repeated
    /// notifications.
    /// </summary>
    public static void subscribe(Binding t, object o) { ((QuameRio.ListDataSource<QuameRio.ButtonBarButtonBase>)o).Changed += (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), t, typeof(Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null)); }
    public static void unsubscribe(Binding t, object o) { ((QuameRio.ListDataSource<QuameRio.ButtonBarButtonBase>)o).Changed -= (DataSourceChangedDelegate)Delegate.CreateDelegate(typeof(DataSourceChangedDelegate), t, typeof(Binding).GetMethod("Handler1", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(object)}, null)); }
}
/// <summary>
/// Adapter for QuameRio.ButtonBarButtonBase: six read-only getters and no methods.
/// </summary>
public static class TypeAdapter_QuameRio_ButtonBarButtonBase {
    public static Value property_get_automationid(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarButtonBase)o).property_automationid); }
    public static Value property_get_sensitive(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarButtonBase)o).property_sensitive); }
    public static Value property_get_visible(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarButtonBase)o).property_visible); }
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarButtonBase)o).property_data); }
    public static Value property_get_text(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarButtonBase)o).property_text); }
    public static Value property_get_allcaps(Binding t, object o) { return t.MakeDynamic(((QuameRio.ButtonBarButtonBase)o).property_allcaps); }
}
/// <summary>
/// Adapter for QuameRio.BoxPanelItemCtx: four getters and one reflected method.
/// </summary>
public static class TypeAdapter_QuameRio_BoxPanelItemCtx {
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanelItemCtx)o).property_data); }
    public static Value property_get_display(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanelItemCtx)o).property_display); }
    public static Value property_get_index(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanelItemCtx)o).property_index); }
    public static Value property_get_parent(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanelItemCtx)o).property_parent); }
    /// <summary>
    /// Parameters must be exactly Selection then string. Reversing their order or passing a subtype
    /// would fail the lookup.
    /// </summary>
    public static MethodBase[] method_selection_clicked() { return new MethodBase[]{ typeof(QuameRio.BoxPanelItemCtx).GetMethod("method_selection_clicked", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.Selection), typeof(string)}, null) }; }
}
/// <summary>
/// Casts to the type nested inside BoxPanelItemCtx and exposes its index.
/// </summary>
public static class TypeAdapter_QuameRio_BoxPanelItemCtx_p_DisplayProperties {
    public static Value property_get_index(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanelItemCtx.DisplayProperties)o).property_index); }
}
/// <summary>
/// Adapter for QuameRio.BoxPanel, with read-only data and display.
/// </summary>
public static class TypeAdapter_QuameRio_BoxPanel {
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanel)o).property_data); }
    public static Value property_get_display(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanel)o).property_display); }
}
/// <summary>
/// Casts to the DisplayProperties type nested in BoxPanel, a different type from the one nested in
/// BoxPanelItemCtx, and exposes its count.
/// </summary>
public static class TypeAdapter_QuameRio_BoxPanel_p_DisplayProperties {
    public static Value property_get_count(Binding t, object o) { return t.MakeDynamic(((QuameRio.BoxPanel.DisplayProperties)o).property_count); }
}
/// <summary>
/// Reads data from the event-args type nested in Widget.
/// </summary>
public static class TypeAdapter_QuameRio_Widget_p_tooltipeventargs {
    public static Value property_get_data(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget.tooltipeventargs)o).property_data); }
}
/// <summary>
/// Adapter for QuameRio.Widget, the only adapter with setters. It also reflects four key and click
/// methods and subscribes through the widget itself rather than through a Changed event.
/// </summary>
public static class TypeAdapter_QuameRio_Widget {
    /// <summary>
    /// Of these fifteen getters, only marked, selected2, selected, checked, sensitive and visible
    /// have matching setters below.
    /// </summary>
    public static Value property_get_methods(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_methods); }
    public static Value property_get_hovered(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_hovered); }
    public static Value property_get_root_location(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_root_location); }
    public static Value property_get_size(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_size); }
    public static Value property_get_name(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_name); }
    public static Value property_get_marked(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_marked); }
    public static Value property_get_selected2(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_selected2); }
    public static Value property_get_selected(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_selected); }
    public static Value property_get_checked(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_checked); }
    public static Value property_get_sensitive(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_sensitive); }
    public static Value property_get_pegged(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_pegged); }
    public static Value property_get_visible(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_visible); }
    public static Value property_get_class(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_class); }
    public static Value property_get_analyticsid(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_analyticsid); }
    public static Value property_get_block_keys(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget)o).property_block_keys); }
    /// <summary>
    /// Each setter coerces the Value to bool before assigning. For example, a Value that
    /// CoerceValue turns into true sets property_marked to true. The unboxing cast throws
    /// InvalidCastException if the coerced result is not a bool.
    /// </summary>
    public static void property_set_marked(Binding t, object o, Value value) { ((QuameRio.Widget)o).property_marked = (bool)t.CoerceValue(value, typeof(bool)); }
    public static void property_set_selected2(Binding t, object o, Value value) { ((QuameRio.Widget)o).property_selected2 = (bool)t.CoerceValue(value, typeof(bool)); }
    public static void property_set_selected(Binding t, object o, Value value) { ((QuameRio.Widget)o).property_selected = (bool)t.CoerceValue(value, typeof(bool)); }
    public static void property_set_checked(Binding t, object o, Value value) { ((QuameRio.Widget)o).property_checked = (bool)t.CoerceValue(value, typeof(bool)); }
    public static void property_set_sensitive(Binding t, object o, Value value) { ((QuameRio.Widget)o).property_sensitive = (bool)t.CoerceValue(value, typeof(bool)); }
    public static void property_set_visible(Binding t, object o, Value value) { ((QuameRio.Widget)o).property_visible = (bool)t.CoerceValue(value, typeof(bool)); }
    /// <summary>
    /// Matches only a method taking exactly one QuameRio.KeyEvent.
    /// </summary>
    public static MethodBase[] method_run_key_handlers() { return new MethodBase[]{ typeof(QuameRio.Widget).GetMethod("method_run_key_handlers", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(QuameRio.KeyEvent)}, null) }; }
    /// <summary>
    /// Takes a single string, while method_register_key_handler takes a string and a handler.
    /// </summary>
    public static MethodBase[] method_deregister_key_handler() { return new MethodBase[]{ typeof(QuameRio.Widget).GetMethod("method_deregister_key_handler", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(string)}, null) }; }
    /// <summary>
    /// The second parameter type must be exactly Func&lt;KeyEvent, bool&gt;. A method taking any
    /// other delegate type is not matched.
    /// </summary>
    public static MethodBase[] method_register_key_handler() { return new MethodBase[]{ typeof(QuameRio.Widget).GetMethod("method_register_key_handler", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{typeof(string), typeof(Func<QuameRio.KeyEvent, bool>)}, null) }; }
    /// <summary>
    /// Resolves a parameterless method_click instance method.
    /// </summary>
    public static MethodBase[] method_click() { return new MethodBase[]{ typeof(QuameRio.Widget).GetMethod("method_click", BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance, null, new System.Type[]{}, null) }; }
    /// <summary>
    /// Unlike the list adapters, no delegate is built here: the binding's _cx is passed straight to
    /// Widget.Subscribe, and the widget decides what to register.
    /// </summary>
    public static void subscribe(Binding t, object o) { ((QuameRio.Widget)o).Subscribe(t._cx); }
    /// <summary>
    /// Passes the same t._cx object given to Subscribe, so use the same Binding instance to undo a
    /// subscription.
    /// </summary>
    public static void unsubscribe(Binding t, object o) { ((QuameRio.Widget)o).Unsubscribe(t._cx); }
}
/// <summary>
/// Exposes y and x of the scriptrootlocation type nested in Widget, both read-only.
/// </summary>
public static class TypeAdapter_QuameRio_Widget_p_scriptrootlocation {
    public static Value property_get_y(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget.scriptrootlocation)o).property_y); }
    public static Value property_get_x(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget.scriptrootlocation)o).property_x); }
}
/// <summary>
/// Exposes height and width of the scriptsize type nested in Widget, both read-only.
/// </summary>
public static class TypeAdapter_QuameRio_Widget_p_scriptsize {
    public static Value property_get_height(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget.scriptsize)o).property_height); }
    public static Value property_get_width(Binding t, object o) { return t.MakeDynamic(((QuameRio.Widget.scriptsize)o).property_width); }
}
