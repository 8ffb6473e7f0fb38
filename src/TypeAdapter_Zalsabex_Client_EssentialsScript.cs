/*
 * Connects EssentialsScript to the runtime through static entry points that receive the script as
 * a plain object. Property getters cast that object, read one member and pass the value to the
 * given Binding's MakeDynamic, so the runtime gets a Value rather than the member's own type.
 * Method entries use reflection to return a one-element MethodBase array describing a script
 * method. Each method_X and constmethod_X pair asks for the same constmethod_X signature, so both
 * names reach one script method. The class keeps no state: each call repeats its cast or its
 * reflection lookup, and no call depends on another having run first.
 */
using System;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client;
using Zalsabex.Client.Models;

// Exposes EssentialsScript to the runtime: property reads are wrapped as dynamic
// values, and each method entry resolves the script's const method of that name.
public static class TypeAdapter_Zalsabex_Client_EssentialsScript
{
    /// <summary>
    /// Lookups see public and non-public instance methods only. A constmethod_ declared static on
    /// EssentialsScript would not be found. A private method inherited from a base class would not
    /// be found either, because reflection without DeclaredOnly does not return base-class private
    /// members.
    /// </summary>
    private const BindingFlags ScriptMembers = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

    /// <summary>
    /// Takes the script method's name and its parameter types in declaration order. When several
    /// methods share the name, the type list picks the overload. Each call builds a fresh array
    /// holding exactly one element: the match, or null when GetMethod finds none. Because of that,
    /// the array's length never shows whether the lookup succeeded.
    /// </summary>
    private static MethodBase[] FindScriptMethod(string name, params Type[] parameterTypes)
    {
        // Binder and modifiers are null, so the default binder compares the types. For example,
        // FindScriptMethod("constmethod_font", typeof(double), typeof(double)) asks for
        // constmethod_font(double, double) on EssentialsScript and wraps that MethodInfo in a
        // one-element array.
        return new MethodBase[] { typeof(EssentialsScript).GetMethod(name, ScriptMembers, null, parameterTypes, null) };
    }

    /// <summary>
    /// Every getter has this shape. The untyped script argument is cast to EssentialsScript, so an
    /// object of another type throws InvalidCastException and a null script throws
    /// NullReferenceException. The explicit object cast hands the member's value to MakeDynamic as
    /// object, whatever its declared type.
    /// </summary>
    public static Value property_get_hero_arrow_right(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_hero_arrow_right);
    public static Value property_get_hero_arrow_left(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_hero_arrow_left);
    public static Value property_get_hero_arrow_size(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_hero_arrow_size);
    public static Value property_get_hero_credit_box_height(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_hero_credit_box_height);
    /// <summary>
    /// Each getter name maps to a member by dropping get_ from the name. For example,
    /// property_get_desktop_band_gap reads property_desktop_band_gap.
    /// </summary>
    public static Value property_get_desktop_band_gap(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_desktop_band_gap);
    public static Value property_get_desktop_thumb(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_desktop_thumb);
    public static Value property_get_sheet_credit_height(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_sheet_credit_height);
    public static Value property_get_sheet_credit_width(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_sheet_credit_width);
    public static Value property_get_sheet_title_height(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_sheet_title_height);
    public static Value property_get_sheet_title_top(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_sheet_title_top);
    public static Value property_get_sheet_header_height(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_sheet_header_height);
    /// <summary>
    /// The member is read when the getter is called, from the script instance passed in. Nothing is
    /// held between calls.
    /// </summary>
    public static Value property_get_hidden_pose(Binding binding, object script) => binding.MakeDynamic((object)((EssentialsScript)script).property_hidden_pose);

    /// <summary>
    /// From here each script method has two entries with identical bodies, method_X and
    /// constmethod_X. Both resolve constmethod_X, so a request under either name yields the same
    /// MethodBase. Changing a signature on EssentialsScript means editing the type list in both
    /// lines of the pair; otherwise each returns a null element.
    /// </summary>
    public static MethodBase[] method_duration() => FindScriptMethod("constmethod_duration", typeof(int));
    public static MethodBase[] constmethod_duration() => FindScriptMethod("constmethod_duration", typeof(int));
    /// <summary>
    /// deck_step and strip_thumbs both ask for a single EssentialsLayout parameter, so only the
    /// name string tells the two lookups apart.
    /// </summary>
    public static MethodBase[] method_deck_step() => FindScriptMethod("constmethod_deck_step", typeof(EssentialsLayout));
    public static MethodBase[] constmethod_deck_step() => FindScriptMethod("constmethod_deck_step", typeof(EssentialsLayout));
    /// <summary>
    /// format is the only lookup here whose type list includes strings: two doubles followed by two
    /// strings, in that order.
    /// </summary>
    public static MethodBase[] method_format() => FindScriptMethod("constmethod_format", typeof(double), typeof(double), typeof(string), typeof(string));
    public static MethodBase[] constmethod_format() => FindScriptMethod("constmethod_format", typeof(double), typeof(double), typeof(string), typeof(string));
    /// <summary>
    /// font has the same (double, double) type list as sheet_box_height, sheet_scale,
    /// sheet_credit_left and player_height. Its name string is the only thing that separates it
    /// from them.
    /// </summary>
    public static MethodBase[] method_font() => FindScriptMethod("constmethod_font", typeof(double), typeof(double));
    public static MethodBase[] constmethod_font() => FindScriptMethod("constmethod_font", typeof(double), typeof(double));
    public static MethodBase[] method_strip_thumbs() => FindScriptMethod("constmethod_strip_thumbs", typeof(EssentialsLayout));
    public static MethodBase[] constmethod_strip_thumbs() => FindScriptMethod("constmethod_strip_thumbs", typeof(EssentialsLayout));
    /// <summary>
    /// layout's types put both bools before both doubles. Matching is by position, so a script
    /// method declared (double, double, bool, bool) would not be returned.
    /// </summary>
    public static MethodBase[] method_layout() => FindScriptMethod("constmethod_layout", typeof(bool), typeof(bool), typeof(double), typeof(double));
    public static MethodBase[] constmethod_layout() => FindScriptMethod("constmethod_layout", typeof(bool), typeof(bool), typeof(double), typeof(double));
    /// <summary>
    /// thumb_count is the only lookup pairing EssentialsLayout with a trailing int.
    /// </summary>
    public static MethodBase[] method_thumb_count() => FindScriptMethod("constmethod_thumb_count", typeof(EssentialsLayout), typeof(int));
    public static MethodBase[] constmethod_thumb_count() => FindScriptMethod("constmethod_thumb_count", typeof(EssentialsLayout), typeof(int));
    /// <summary>
    /// thumb_opacity asks for two ints followed by one bool.
    /// </summary>
    public static MethodBase[] method_thumb_opacity() => FindScriptMethod("constmethod_thumb_opacity", typeof(int), typeof(int), typeof(bool));
    public static MethodBase[] constmethod_thumb_opacity() => FindScriptMethod("constmethod_thumb_opacity", typeof(int), typeof(int), typeof(bool));
    /// <summary>
    /// band_subtitle, band_emphasis, band_title and band_look all ask for two bools.
    /// band_background asks for three, so the bool count alone fixes which overload each lookup
    /// picks.
    /// </summary>
    public static MethodBase[] method_band_subtitle() => FindScriptMethod("constmethod_band_subtitle", typeof(bool), typeof(bool));
    public static MethodBase[] constmethod_band_subtitle() => FindScriptMethod("constmethod_band_subtitle", typeof(bool), typeof(bool));
    public static MethodBase[] method_band_emphasis() => FindScriptMethod("constmethod_band_emphasis", typeof(bool), typeof(bool));
    public static MethodBase[] constmethod_band_emphasis() => FindScriptMethod("constmethod_band_emphasis", typeof(bool), typeof(bool));
    public static MethodBase[] method_band_title() => FindScriptMethod("constmethod_band_title", typeof(bool), typeof(bool));
    public static MethodBase[] constmethod_band_title() => FindScriptMethod("constmethod_band_title", typeof(bool), typeof(bool));
    public static MethodBase[] method_band_background() => FindScriptMethod("constmethod_band_background", typeof(bool), typeof(bool), typeof(bool));
    public static MethodBase[] constmethod_band_background() => FindScriptMethod("constmethod_band_background", typeof(bool), typeof(bool), typeof(bool));
    public static MethodBase[] method_band_look() => FindScriptMethod("constmethod_band_look", typeof(bool), typeof(bool));
    public static MethodBase[] constmethod_band_look() => FindScriptMethod("constmethod_band_look", typeof(bool), typeof(bool));
    /// <summary>
    /// sheet_box_height and sheet_scale share the (double, double) shape. sheet_height below widens
    /// it to four doubles.
    /// </summary>
    public static MethodBase[] method_sheet_box_height() => FindScriptMethod("constmethod_sheet_box_height", typeof(double), typeof(double));
    public static MethodBase[] constmethod_sheet_box_height() => FindScriptMethod("constmethod_sheet_box_height", typeof(double), typeof(double));
    public static MethodBase[] method_sheet_scale() => FindScriptMethod("constmethod_sheet_scale", typeof(double), typeof(double));
    public static MethodBase[] constmethod_sheet_scale() => FindScriptMethod("constmethod_sheet_scale", typeof(double), typeof(double));
    /// <summary>
    /// sheet_height is the only lookup with exactly four double parameters and nothing else.
    /// </summary>
    public static MethodBase[] method_sheet_height() => FindScriptMethod("constmethod_sheet_height", typeof(double), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_sheet_height() => FindScriptMethod("constmethod_sheet_height", typeof(double), typeof(double), typeof(double), typeof(double));
    /// <summary>
    /// sheet_credit_top takes one double, the same single-parameter shape used by drag_starts near
    /// the end.
    /// </summary>
    public static MethodBase[] method_sheet_credit_top() => FindScriptMethod("constmethod_sheet_credit_top", typeof(double));
    public static MethodBase[] constmethod_sheet_credit_top() => FindScriptMethod("constmethod_sheet_credit_top", typeof(double));
    public static MethodBase[] method_sheet_credit_left() => FindScriptMethod("constmethod_sheet_credit_left", typeof(double), typeof(double));
    public static MethodBase[] constmethod_sheet_credit_left() => FindScriptMethod("constmethod_sheet_credit_left", typeof(double), typeof(double));
    /// <summary>
    /// card_pose_dragged has the longest list, eight parameters: EssentialsLayout, double, bool,
    /// four doubles, then a final bool. Every position must match the script declaration exactly.
    /// </summary>
    public static MethodBase[] method_card_pose_dragged() => FindScriptMethod("constmethod_card_pose_dragged", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double), typeof(double), typeof(bool));
    public static MethodBase[] constmethod_card_pose_dragged() => FindScriptMethod("constmethod_card_pose_dragged", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double), typeof(double), typeof(bool));
    /// <summary>
    /// hero_credit_top, hero_credit_left, hero_intro_compact, hero_intro_width and hero_step all
    /// take EssentialsLayout followed by three doubles.
    /// </summary>
    public static MethodBase[] method_hero_credit_top() => FindScriptMethod("constmethod_hero_credit_top", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_credit_top() => FindScriptMethod("constmethod_hero_credit_top", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_credit_left() => FindScriptMethod("constmethod_hero_credit_left", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_credit_left() => FindScriptMethod("constmethod_hero_credit_left", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_intro_compact() => FindScriptMethod("constmethod_hero_intro_compact", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_intro_compact() => FindScriptMethod("constmethod_hero_intro_compact", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_intro_width() => FindScriptMethod("constmethod_hero_intro_width", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_intro_width() => FindScriptMethod("constmethod_hero_intro_width", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_step() => FindScriptMethod("constmethod_hero_step", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_step() => FindScriptMethod("constmethod_hero_step", typeof(EssentialsLayout), typeof(double), typeof(double), typeof(double));
    /// <summary>
    /// hero_card_brightness takes EssentialsLayout, a double and a bool. It is the short form of
    /// the hero_card signatures that follow.
    /// </summary>
    public static MethodBase[] method_hero_card_brightness() => FindScriptMethod("constmethod_hero_card_brightness", typeof(EssentialsLayout), typeof(double), typeof(bool));
    public static MethodBase[] constmethod_hero_card_brightness() => FindScriptMethod("constmethod_hero_card_brightness", typeof(EssentialsLayout), typeof(double), typeof(bool));
    /// <summary>
    /// hero_card_height, hero_card_width, hero_card_top and hero_card_left share one six-parameter
    /// list: EssentialsLayout, double, bool, then three doubles.
    /// </summary>
    public static MethodBase[] method_hero_card_height() => FindScriptMethod("constmethod_hero_card_height", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_card_height() => FindScriptMethod("constmethod_hero_card_height", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_card_width() => FindScriptMethod("constmethod_hero_card_width", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_card_width() => FindScriptMethod("constmethod_hero_card_width", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_card_top() => FindScriptMethod("constmethod_hero_card_top", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_card_top() => FindScriptMethod("constmethod_hero_card_top", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_hero_card_left() => FindScriptMethod("constmethod_hero_card_left", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_hero_card_left() => FindScriptMethod("constmethod_hero_card_left", typeof(EssentialsLayout), typeof(double), typeof(bool), typeof(double), typeof(double), typeof(double));
    /// <summary>
    /// card_z, card_opacity and card_rotate_y each take an EssentialsLayout and one double.
    /// </summary>
    public static MethodBase[] method_card_z() => FindScriptMethod("constmethod_card_z", typeof(EssentialsLayout), typeof(double));
    public static MethodBase[] constmethod_card_z() => FindScriptMethod("constmethod_card_z", typeof(EssentialsLayout), typeof(double));
    public static MethodBase[] method_card_opacity() => FindScriptMethod("constmethod_card_opacity", typeof(EssentialsLayout), typeof(double));
    public static MethodBase[] constmethod_card_opacity() => FindScriptMethod("constmethod_card_opacity", typeof(EssentialsLayout), typeof(double));
    public static MethodBase[] method_card_rotate_y() => FindScriptMethod("constmethod_card_rotate_y", typeof(EssentialsLayout), typeof(double));
    public static MethodBase[] constmethod_card_rotate_y() => FindScriptMethod("constmethod_card_rotate_y", typeof(EssentialsLayout), typeof(double));
    /// <summary>
    /// player_height is another (double, double) lookup, distinguished from font and the sheet
    /// entries only by name.
    /// </summary>
    public static MethodBase[] method_player_height() => FindScriptMethod("constmethod_player_height", typeof(double), typeof(double));
    public static MethodBase[] constmethod_player_height() => FindScriptMethod("constmethod_player_height", typeof(double), typeof(double));
    /// <summary>
    /// perspective, deck_top, band_height and scale all ask for a bool followed by one double.
    /// </summary>
    public static MethodBase[] method_perspective() => FindScriptMethod("constmethod_perspective", typeof(bool), typeof(double));
    public static MethodBase[] constmethod_perspective() => FindScriptMethod("constmethod_perspective", typeof(bool), typeof(double));
    /// <summary>
    /// deck_height extends the bool-then-double shape with a second double.
    /// </summary>
    public static MethodBase[] method_deck_height() => FindScriptMethod("constmethod_deck_height", typeof(bool), typeof(double), typeof(double));
    public static MethodBase[] constmethod_deck_height() => FindScriptMethod("constmethod_deck_height", typeof(bool), typeof(double), typeof(double));
    public static MethodBase[] method_deck_top() => FindScriptMethod("constmethod_deck_top", typeof(bool), typeof(double));
    public static MethodBase[] constmethod_deck_top() => FindScriptMethod("constmethod_deck_top", typeof(bool), typeof(double));
    /// <summary>
    /// reflection_blur takes a leading bool followed by four doubles.
    /// </summary>
    public static MethodBase[] method_reflection_blur() => FindScriptMethod("constmethod_reflection_blur", typeof(bool), typeof(double), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_reflection_blur() => FindScriptMethod("constmethod_reflection_blur", typeof(bool), typeof(double), typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_band_height() => FindScriptMethod("constmethod_band_height", typeof(bool), typeof(double));
    public static MethodBase[] constmethod_band_height() => FindScriptMethod("constmethod_band_height", typeof(bool), typeof(double));
    /// <summary>
    /// band_scale ends with an int after two doubles. A script method declaring a double in that
    /// position would not be returned.
    /// </summary>
    public static MethodBase[] method_band_scale() => FindScriptMethod("constmethod_band_scale", typeof(double), typeof(double), typeof(int));
    public static MethodBase[] constmethod_band_scale() => FindScriptMethod("constmethod_band_scale", typeof(double), typeof(double), typeof(int));
    public static MethodBase[] method_scale() => FindScriptMethod("constmethod_scale", typeof(bool), typeof(double));
    public static MethodBase[] constmethod_scale() => FindScriptMethod("constmethod_scale", typeof(bool), typeof(double));
    /// <summary>
    /// scrolled_away and drag_commit both take three doubles, so their name strings must stay
    /// distinct.
    /// </summary>
    public static MethodBase[] method_scrolled_away() => FindScriptMethod("constmethod_scrolled_away", typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_scrolled_away() => FindScriptMethod("constmethod_scrolled_away", typeof(double), typeof(double), typeof(double));
    public static MethodBase[] method_drag_commit() => FindScriptMethod("constmethod_drag_commit", typeof(double), typeof(double), typeof(double));
    public static MethodBase[] constmethod_drag_commit() => FindScriptMethod("constmethod_drag_commit", typeof(double), typeof(double), typeof(double));
    /// <summary>
    /// drag_shown mixes types as double, int, int, double; the two ints sit in the middle
    /// positions.
    /// </summary>
    public static MethodBase[] method_drag_shown() => FindScriptMethod("constmethod_drag_shown", typeof(double), typeof(int), typeof(int), typeof(double));
    public static MethodBase[] constmethod_drag_shown() => FindScriptMethod("constmethod_drag_shown", typeof(double), typeof(int), typeof(int), typeof(double));
    /// <summary>
    /// drag_starts resolves a single-double method, like sheet_credit_top.
    /// </summary>
    public static MethodBase[] method_drag_starts() => FindScriptMethod("constmethod_drag_starts", typeof(double));
    public static MethodBase[] constmethod_drag_starts() => FindScriptMethod("constmethod_drag_starts", typeof(double));
    /// <summary>
    /// phone_window_card and window_card both take three ints and differ only by name.
    /// </summary>
    public static MethodBase[] method_phone_window_card() => FindScriptMethod("constmethod_phone_window_card", typeof(int), typeof(int), typeof(int));
    public static MethodBase[] constmethod_phone_window_card() => FindScriptMethod("constmethod_phone_window_card", typeof(int), typeof(int), typeof(int));
    public static MethodBase[] method_window_card() => FindScriptMethod("constmethod_window_card", typeof(int), typeof(int), typeof(int));
    public static MethodBase[] constmethod_window_card() => FindScriptMethod("constmethod_window_card", typeof(int), typeof(int), typeof(int));
    /// <summary>
    /// window_centre, the last entry, takes an int followed by two doubles.
    /// </summary>
    public static MethodBase[] method_window_centre() => FindScriptMethod("constmethod_window_centre", typeof(int), typeof(double), typeof(double));
    public static MethodBase[] constmethod_window_centre() => FindScriptMethod("constmethod_window_centre", typeof(int), typeof(double), typeof(double));
}
