/*
 * Holds widget style settings that are read in through Zendazo attributes, and works out the value
 * of each setting for a widget in a given state. GetStyles gathers a widget's inline style, the
 * styles named in a space-separated list, and the default style for its widget type into a
 * StyleLookup, in that priority order. Each Get* method walks that lookup one root at a time.
 * Within a root, a matching StyleWhen entry overrides the root's own value before the search moves
 * on to the next root. StyleRoot and DefaultStyle register themselves in per-LoadContext caches
 * when loaded, and name lookups search a context first and then its parents.
 * StyleRoot.InitDefaultStyles fills those caches with the built-in defaults for widget types.
 */
using System;
using Zendazo;
using System.Collections.Generic;
using Meltelio;
using System.Drawing;

namespace QuameRio
{
    /// <summary>
    /// Base set of optional style settings shared by StyleRoot and StyleWhen. A null property means
    /// "not set here", which lets CopyTo and the Get* lookups fall through to other sources.
    /// </summary>
    public class Style
    {
        /// <summary>
        /// Context the style was loaded in. StyleRoot uses it to resolve copystyle names in
        /// AddInclude and to register itself in StyleRootCache in OnLoaded.
        /// </summary>
        protected readonly LoadContext _loadcontext;
        /// <summary>
        /// Separator array for the Split in GetStyles. Only the space character splits names, so a
        /// tab stays part of a name.
        /// </summary>
        private static readonly char[] _space = new char[] { ' ' };

        /// <summary>
        /// Stores the load context. The StyleRoot and StyleWhen constructors pass theirs straight
        /// through to this one.
        /// </summary>
        [ZendazoConstructor]
        public Style(LoadContext loadcontext)
        {
            _loadcontext = loadcontext;
        }

        /// <summary>
        /// Each property below is bound to the attribute name given in its ZendazoProperty and
        /// stays null until something sets it.
        /// </summary>
        [ZendazoProperty("background")]
        public string? Background { get; set; }
        [ZendazoProperty("overlay")]
        public string? Overlay { get; set; }
        /// <summary>
        /// Nullable value type; GetPadding and GetInnerPadding unwrap it with .Value and fall back
        /// to Padding.ZeroPadding.
        /// </summary>
        [ZendazoProperty("padding")]
        public Padding? Padding { get; set; }
        [ZendazoProperty("spacing")]
        public int? Spacing { get; set; }
        [ZendazoProperty("separator")]
        public string? Separator { get; set; }
        [ZendazoProperty("font")]
        public string? Font { get; set; }
        [ZendazoProperty("color")]
        public string? Color { get; set; }
        /// <summary>
        /// Stored as a nullable Point; GetDropShadow returns Point(0, 0) when no source sets it.
        /// </summary>
        [ZendazoProperty("dropshadow")]
        public Point? DropShadow { get; set; }
        [ZendazoProperty("dropshadowcolor")]
        public string? DropShadowColor { get; set; }
        [ZendazoProperty("alignment")]
        public string? Alignment { get; set; }
        /// <summary>
        /// Tri-state like Underline: GetWrap and GetUnderline pass null through, so callers can
        /// tell "unset" from false.
        /// </summary>
        [ZendazoProperty("wrap")]
        public bool? Wrap { get; set; }
        [ZendazoProperty("underline")]
        public bool? Underline { get; set; }
        [ZendazoProperty("extralinespacing")]
        public int? ExtraLineSpacing { get; set; }
        /// <summary>
        /// Unlike Wrap and Underline, GetAllCaps turns an unset value into false.
        /// </summary>
        [ZendazoProperty("allcaps")]
        public bool? AllCaps { get; set; }
        [ZendazoProperty("innerbackground")]
        public string? InnerBackground { get; set; }
        [ZendazoProperty("innerpadding")]
        public Padding? InnerPadding { get; set; }
        [ZendazoProperty("failedimage")]
        public string? FailedImage { get; set; }
        [ZendazoProperty("loadingimage")]
        public string? LoadingImage { get; set; }
        [ZendazoProperty("noneimage")]
        public string? NoneImage { get; set; }
        [ZendazoProperty("overlayimage")]
        public string? OverlayImage { get; set; }
        [ZendazoProperty("inputemptycolor")]
        public string? InputEmptyColor { get; set; }
        [ZendazoProperty("menutailtop")]
        public string? MenuTailTop { get; set; }
        [ZendazoProperty("menutailbottom")]
        public string? MenuTailBottom { get; set; }
        [ZendazoProperty("menutailleft")]
        public string? MenuTailLeft { get; set; }
        [ZendazoProperty("menutailright")]
        public string? MenuTailRight { get; set; }
        [ZendazoProperty("scrollbarbar")]
        public string? ScrollBarBar { get; set; }
        [ZendazoProperty("scrollbarhandle")]
        public string? ScrollBarHandle { get; set; }
        [ZendazoProperty("scrollbarhandlemouseover")]
        public string? ScrollBarHandleMouseOver { get; set; }
        [ZendazoProperty("scrollbarhandlemousedown")]
        public string? ScrollBarHandleMouseDown { get; set; }

        /// <summary>
        /// Overlays this style's set properties onto s. Each non-null value replaces the one in s,
        /// while null ones leave s untouched. Example: copying {Color = "#fff"} onto {Color =
        /// "#000", Font = "14-regular"} gives {Color = "#fff", Font = "14-regular"}. Only
        /// properties declared on Style are copied; StyleRoot's Name and Whens are not touched
        /// here.
        /// </summary>
        public void CopyTo(Style s)
        {
            if (this.Background != null)
                s.Background = this.Background;
            if (this.InnerBackground != null)
                s.InnerBackground = this.InnerBackground;
            if (this.Overlay != null)
                s.Overlay = this.Overlay;
            if (this.Padding != null)
                s.Padding = this.Padding;
            if (this.InnerPadding != null)
                s.InnerPadding = this.InnerPadding;
            if (this.Spacing != null)
                s.Spacing = this.Spacing;
            if (this.Separator != null)
                s.Separator = this.Separator;
            if (this.Font != null)
                s.Font = this.Font;
            if (this.Color != null)
                s.Color = this.Color;
            if (this.DropShadow != null)
                s.DropShadow = this.DropShadow;
            if (this.DropShadowColor != null)
                s.DropShadowColor = this.DropShadowColor;
            if (this.Alignment != null)
                s.Alignment = this.Alignment;
            if (this.Wrap != null)
                s.Wrap = this.Wrap;
            if (this.Underline != null)
                s.Underline = this.Underline;
            if (this.ExtraLineSpacing != null)
                s.ExtraLineSpacing = this.ExtraLineSpacing;
            if (this.AllCaps != null)
                s.AllCaps = this.AllCaps;
            if (this.FailedImage != null)
                s.FailedImage = this.FailedImage;
            if (this.LoadingImage != null)
                s.LoadingImage = this.LoadingImage;
            if (this.NoneImage != null)
                s.NoneImage = this.NoneImage;
            if (this.OverlayImage != null)
                s.OverlayImage = this.OverlayImage;
            if (this.InputEmptyColor != null)
                s.InputEmptyColor = this.InputEmptyColor;
            if (this.MenuTailTop != null)
                s.MenuTailTop = this.MenuTailTop;
            if (this.MenuTailBottom != null)
                s.MenuTailBottom = this.MenuTailBottom;
            if (this.MenuTailLeft != null)
                s.MenuTailLeft = this.MenuTailLeft;
            if (this.MenuTailRight != null)
                s.MenuTailRight = this.MenuTailRight;
            if (this.ScrollBarBar != null)
                s.ScrollBarBar = this.ScrollBarBar;
            if (this.ScrollBarHandle != null)
                s.ScrollBarHandle = this.ScrollBarHandle;
            if (this.ScrollBarHandleMouseOver != null)
                s.ScrollBarHandleMouseOver = this.ScrollBarHandleMouseOver;
            if (this.ScrollBarHandleMouseDown != null)
                s.ScrollBarHandleMouseDown = this.ScrollBarHandleMouseDown;
        }

        /// <summary>
        /// Builds the ordered list of style roots for one widget. Position in r.Items is priority,
        /// because every Get* method returns the first value it finds. The order is: inline style,
        /// then each name in styleslist from left to right, then the widget type's default style
        /// when usedefault is true. NeedsHitTest is raised if any collected root needs it.
        /// </summary>
        public static StyleLookup GetStyles(Widget? w, string widgettype, string styleslist, LoadContext? loadcontext = null, bool usedefault = true)
        {
            StyleLookup? r = new StyleLookup();

            if (w != null)
            {
                // An explicit loadcontext argument wins; otherwise the widget's own context is
                // used, so names resolve from where the widget was loaded.
                if (loadcontext == null)
                {
                    loadcontext = w.LoadContext;
                }
                if (w.InlineStyle != null)
                {
                    // Each of the three adding blocks creates Items if it is still null before
                    // appending to it.
                    if (r.Items == null)
                    {
                        r.Items = new List<StyleRoot>();
                    }

                    r.Items.Add(w.InlineStyle);
                    // The lookup's NeedsHitTest becomes true as soon as any collected root has a
                    // hover, pressed or long-pressed When; it is never reset to false here.
                    if (w.InlineStyle.NeedsHitTest)
                    {
                        r.NeedsHitTest = true;
                    }
                }
            }

            if (styleslist != null)
            {
                // Trimming removes outer whitespace of any kind, while the split below only
                // removes spaces.
                styleslist = styleslist.Trim();
            }

            if (styleslist != null)
            {
                // do not use Split(char, StringSplitOptions) because it's unavailable in netstandard2.0
                string[] names = styleslist.Split(_space, StringSplitOptions.RemoveEmptyEntries);
                // Example: " big  red " splits into ["big", "red"], so "big" is added before "red"
                // and takes priority over it.
                foreach (string name in names)
                {
                    // Resolved through the context chain. With no widget and no loadcontext
                    // argument the context is null, GetStyle returns null, and the name is
                    // rejected below.
                    StyleRoot? s = StyleRoot.GetStyle(loadcontext, name);
                    if (s != null)
                    {
                        if (r.Items == null)
                        {
                            r.Items = new List<StyleRoot>();
                        }

                        r.Items.Add(s);
                        if (s.NeedsHitTest)
                        {
                            r.NeedsHitTest = true;
                        }
                    }
                    else
                    {
                        // An unknown name aborts the whole lookup instead of being skipped, unlike
                        // a missing default style further down.
                        throw new Exception("invalid style: " + name);
                    }
                }
            }

            // The default style goes last, so any inline or named style overrides it.
            if (usedefault)
            {
                // Maps the widget type to a style name. For example, InitDefaultStyles maps
                // "label" to "__builtin__default_label".
                string? styles = DefaultStyle.GetDefaultStyle(loadcontext, widgettype);
                if (styles != null)
                {
                    StyleRoot? defaultstylesroot = StyleRoot.GetStyle(loadcontext, styles);
                    // A default style name that does not resolve is skipped silently.
                    if (defaultstylesroot != null)
                    {
                        if (r.Items == null)
                        {
                            r.Items = new List<StyleRoot>();
                        }

                        r.Items.Add(defaultstylesroot);
                        if (defaultstylesroot.NeedsHitTest)
                        {
                            r.NeedsHitTest = true;
                        }
                    }
                }
            }

            return r;
        }

        /// <summary>
        /// Resolution pattern shared by every Get* method below. For each root in priority order,
        /// the first StyleWhen of that root whose state matches and that sets the value wins;
        /// otherwise the root's own value is used; otherwise the search moves to the next root.
        /// Example: an inline root sets Background "#111" and a later named root has a hover When
        /// with "#222". A hovered widget still gets "#111", because the inline root is finished
        /// before the named one is looked at. Returns null when nothing sets the value.
        /// </summary>
        public static string? GetBackground(StyleLookup? lookup, WidgetState state)
        {
            // A null lookup, or one with no Items, yields the method's unset result.
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                // Whens are checked in list order, so when two Whens match, the earlier one in the
                // list decides.
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Background != null)
                        {
                            return w.Background;
                        }
                    }
                }
                // Reached only when no matching When in this root sets the value.
                if (root.Background != null)
                {
                    return root.Background;
                }
            }
            return null;
        }

        /// <summary>
        /// Same resolution as GetBackground, applied to InnerBackground; returns null when unset.
        /// </summary>
        public static string? GetInnerBackground(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.InnerBackground != null)
                        {
                            return w.InnerBackground;
                        }
                    }
                }
                if (root.InnerBackground != null)
                {
                    return root.InnerBackground;
                }
            }
            return null;
        }

        /// <summary>
        /// Same resolution as GetBackground, applied to Overlay; returns null when unset.
        /// </summary>
        public static string? GetOverlay(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Overlay != null)
                        {
                            return w.Overlay;
                        }
                    }
                }
                if (root.Overlay != null)
                {
                    return root.Overlay;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves Padding with the same root-then-When order, but returns Padding.ZeroPadding
        /// instead of null when no root sets it.
        /// </summary>
        public static Padding GetPadding(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return QuameRio.Padding.ZeroPadding;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Padding != null)
                        {
                            return w.Padding.Value;
                        }
                    }
                }
                if (root.Padding != null)
                {
                    return root.Padding.Value;
                }
            }
            return QuameRio.Padding.ZeroPadding;
        }

        /// <summary>
        /// Same as GetPadding for InnerPadding, also falling back to Padding.ZeroPadding.
        /// </summary>
        public static Padding GetInnerPadding(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return QuameRio.Padding.ZeroPadding;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.InnerPadding != null)
                        {
                            return w.InnerPadding.Value;
                        }
                    }
                }
                if (root.InnerPadding != null)
                {
                    return root.InnerPadding.Value;
                }
            }
            return QuameRio.Padding.ZeroPadding;
        }

        /// <summary>
        /// Resolves Spacing; an unset value comes back as 0 and cannot be told apart from an
        /// explicit 0.
        /// </summary>
        public static int GetSpacing(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return 0;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Spacing != null)
                        {
                            return w.Spacing.Value;
                        }
                    }
                }
                if (root.Spacing != null)
                {
                    return root.Spacing.Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Resolves Separator with the shared order; returns null when unset.
        /// </summary>
        public static string? GetSeparator(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Separator != null)
                        {
                            return w.Separator;
                        }
                    }
                }
                if (root.Separator != null)
                {
                    return root.Separator;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the font as a string such as the built-in "14-regular"; this method does not
        /// interpret it.
        /// </summary>
        public static string? GetFont(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Font != null)
                        {
                            return w.Font;
                        }
                    }
                }
                if (root.Font != null)
                {
                    return root.Font;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the text color string; returns null when unset.
        /// </summary>
        public static string? GetColor(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Color != null)
                        {
                            return w.Color;
                        }
                    }
                }
                if (root.Color != null)
                {
                    return root.Color;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves DropShadowColor with the shared order; returns null when unset.
        /// </summary>
        public static string? GetDropShadowColor(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.DropShadowColor != null)
                        {
                            return w.DropShadowColor;
                        }
                    }
                }
                if (root.DropShadowColor != null)
                {
                    return root.DropShadowColor;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves DropShadow; returns Point(0, 0) both for a null lookup and when no root sets
        /// it.
        /// </summary>
        public static Point GetDropShadow(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return new Point(0, 0);
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.DropShadow != null)
                        {
                            return w.DropShadow.Value;
                        }
                    }
                }
                if (root.DropShadow != null)
                {
                    return root.DropShadow.Value;
                }
            }
            return new Point(0, 0);
        }

        /// <summary>
        /// Resolves the alignment string, for example "middleleft" in the built-in label style;
        /// returns null when unset.
        /// </summary>
        public static string? GetAlignment(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Alignment != null)
                        {
                            return w.Alignment;
                        }
                    }
                }
                if (root.Alignment != null)
                {
                    return root.Alignment;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a nullable bool, so a caller can distinguish "no style set underline" from an
        /// explicit false.
        /// </summary>
        public static bool? GetUnderline(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Underline != null)
                        {
                            return w.Underline;
                        }
                    }
                }
                if (root.Underline != null)
                {
                    return root.Underline.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Same tri-state result as GetUnderline. The built-in wordlist style sets Wrap to true.
        /// </summary>
        public static bool? GetWrap(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.Wrap != null)
                        {
                            return w.Wrap.Value;
                        }
                    }
                }
                if (root.Wrap != null)
                {
                    return root.Wrap.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves ExtraLineSpacing; unset becomes 0.
        /// </summary>
        public static int GetExtraLineSpacing(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return 0;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.ExtraLineSpacing != null)
                        {
                            return w.ExtraLineSpacing.Value;
                        }
                    }
                }
                if (root.ExtraLineSpacing != null)
                {
                    return root.ExtraLineSpacing.Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Resolves AllCaps; unset becomes false.
        /// </summary>
        public static bool GetAllCaps(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return false;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.AllCaps != null)
                        {
                            return w.AllCaps.Value;
                        }
                    }
                }
                if (root.AllCaps != null)
                {
                    return root.AllCaps.Value;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves FailedImage with the shared order; returns null when unset.
        /// </summary>
        public static string? GetFailedImage(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.FailedImage != null)
                        {
                            return w.FailedImage;
                        }
                    }
                }
                if (root.FailedImage != null)
                {
                    return root.FailedImage;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves LoadingImage with the shared order; returns null when unset.
        /// </summary>
        public static string? GetLoadingImage(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.LoadingImage != null)
                        {
                            return w.LoadingImage;
                        }
                    }
                }
                if (root.LoadingImage != null)
                {
                    return root.LoadingImage;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves NoneImage with the shared order; returns null when unset.
        /// </summary>
        public static string? GetNoneImage(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.NoneImage != null)
                        {
                            return w.NoneImage;
                        }
                    }
                }
                if (root.NoneImage != null)
                {
                    return root.NoneImage;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves OverlayImage; this is a separate property from Overlay and is looked up
        /// independently.
        /// </summary>
        public static string? GetOverlayImage(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.OverlayImage != null)
                        {
                            return w.OverlayImage;
                        }
                    }
                }
                if (root.OverlayImage != null)
                {
                    return root.OverlayImage;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves InputEmptyColor. The built-in text input style sets it to "#aaaaaa".
        /// </summary>
        public static string? GetInputEmptyColor(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.InputEmptyColor != null)
                        {
                            return w.InputEmptyColor;
                        }
                    }
                }
                if (root.InputEmptyColor != null)
                {
                    return root.InputEmptyColor;
                }
            }
            return null;
        }


        /// <summary>
        /// Resolves MenuTailTop with the shared order; returns null when unset.
        /// </summary>
        public static string? GetMenuTailTop(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.MenuTailTop != null)
                        {
                            return w.MenuTailTop;
                        }
                    }
                }
                if (root.MenuTailTop != null)
                {
                    return root.MenuTailTop;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves MenuTailBottom with the shared order; returns null when unset.
        /// </summary>
        public static string? GetMenuTailBottom(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.MenuTailBottom != null)
                        {
                            return w.MenuTailBottom;
                        }
                    }
                }
                if (root.MenuTailBottom != null)
                {
                    return root.MenuTailBottom;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves MenuTailLeft with the shared order; returns null when unset.
        /// </summary>
        public static string? GetMenuTailLeft(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.MenuTailLeft != null)
                        {
                            return w.MenuTailLeft;
                        }
                    }
                }
                if (root.MenuTailLeft != null)
                {
                    return root.MenuTailLeft;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves MenuTailRight with the shared order; returns null when unset.
        /// </summary>
        public static string? GetMenuTailRight(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.MenuTailRight != null)
                        {
                            return w.MenuTailRight;
                        }
                    }
                }
                if (root.MenuTailRight != null)
                {
                    return root.MenuTailRight;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves ScrollBarBar. The built-in scrollbar style sets it to "#808080".
        /// </summary>
        public static string? GetScrollBarBar(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.ScrollBarBar != null)
                        {
                            return w.ScrollBarBar;
                        }
                    }
                }
                if (root.ScrollBarBar != null)
                {
                    return root.ScrollBarBar;
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves ScrollBarHandle. The built-in grid, list, pagegrid and scrollbar styles each
        /// set it.
        /// </summary>
        public static string? GetScrollBarHandle(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.ScrollBarHandle != null)
                        {
                            return w.ScrollBarHandle;
                        }
                    }
                }
                if (root.ScrollBarHandle != null)
                {
                    return root.ScrollBarHandle;
                }
            }
            return null;
        }
        /// <summary>
        /// Resolves ScrollBarHandleMouseOver independently of ScrollBarHandle, so an unset value
        /// returns null rather than the plain handle value.
        /// </summary>
        public static string? GetScrollBarHandleMouseOver(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.ScrollBarHandleMouseOver != null)
                        {
                            return w.ScrollBarHandleMouseOver;
                        }
                    }
                }
                if (root.ScrollBarHandleMouseOver != null)
                {
                    return root.ScrollBarHandleMouseOver;
                }
            }
            return null;
        }
        /// <summary>
        /// Resolves ScrollBarHandleMouseDown independently of the other handle properties; returns
        /// null when unset.
        /// </summary>
        public static string? GetScrollBarHandleMouseDown(StyleLookup? lookup, WidgetState state)
        {
            if (lookup == null || lookup.Items == null)
            {
                return null;
            }
            foreach (StyleRoot root in lookup.Items)
            {
                foreach (StyleWhen w in root.Whens)
                {
                    if (WidgetState.Match(w.State, state))
                    {
                        if (w.ScrollBarHandleMouseDown != null)
                        {
                            return w.ScrollBarHandleMouseDown;
                        }
                    }
                }
                if (root.ScrollBarHandleMouseDown != null)
                {
                    return root.ScrollBarHandleMouseDown;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// A conditional block of style settings inside a StyleRoot. Its values apply only when
    /// WidgetState.Match accepts its State for the widget's current state.
    /// </summary>
    [ZendazoObject]
    public class StyleWhen : Style
    {
        /// <summary>
        /// Filled from the "state" attribute through __state, or directly by AddInclude.
        /// NeedsHitTest inspects it for hover and press states.
        /// </summary>
        public WidgetState State;

        [ZendazoConstructor]
        public StyleWhen(LoadContext loadcontext) : base(loadcontext) { }

        /// <summary>
        /// Write-only binding: the attribute text is parsed into State with negated entries
        /// allowed, and is not kept as a string.
        /// </summary>
        [ZendazoProperty("state")]
        public string? __state
        {
            set { State.Set(value, support_negative: true); }
        }
    }

    /// <summary>
    /// Options for a copystyle child element. When, if given, is a state condition under which the
    /// copied settings apply.
    /// </summary>
    [ZendazoObject]
    public class StyleInclude
    {
        [ZendazoConstructor]
        public StyleInclude() { }

        [ZendazoProperty("when")]
        public string? When { get; set; }
    }

    /// <summary>
    /// Top-level style element. After loading, OnLoaded registers it under its name.
    /// </summary>
    [ZendazoObject("style", Toplevel = true, OnLoaded = "OnLoaded")]
    public class StyleRoot : Style
    {
        /// <summary>
        /// Ordered list of conditional blocks. Order is priority in the Get* lookups, and both
        /// AddWhen and AddInclude append to it.
        /// </summary>
        internal List<StyleWhen> Whens = new List<StyleWhen>();

        [ZendazoConstructor]
        public StyleRoot(LoadContext loadcontext) : base(loadcontext) { }

        /// <summary>
        /// The "style" registry key here is the same one GetStyle passes to
        /// BrooContext.TryGetObject.
        /// </summary>
        [ZendazoProperty("name", RegistryName = "style")]
        public string? Name { get; set; }


        /// <summary>
        /// Appends each when child in the order received, which sets its priority among this root's
        /// Whens.
        /// </summary>
        [ZendazoChildObject("when")]
        public void AddWhen(StyleWhen when)
        {
            if (Whens == null)
            {
                Whens = new List<StyleWhen>();
            }
            Whens.Add(when);
        }

        /// <summary>
        /// Handles a copystyle child by pulling in another style's conditional blocks and base
        /// properties. The named style must already be resolvable from this context; otherwise
        /// loading fails with an exception.
        /// </summary>
        [ZendazoChildObject("copystyle")]
        public void AddInclude(StyleInclude inc, [BrooChildProperty("name")] string name)
        {
            StyleRoot? s = StyleRoot.GetStyle(_loadcontext, name);
            if (s == null)
            {
                throw new Exception("Style include is using invalid style name: " + name);
            }
            if (s.Whens != null)
            {
                // The included StyleWhen objects themselves are appended, not copies, and they go
                // after any Whens this root already has.
                foreach (StyleWhen sw in s.Whens)
                {
                    Whens.Add(sw);
                }
            }

            if (inc.When == null)
            {
                // Without a condition, the included base values overwrite this root's values
                // wherever the included style sets them.
                s.CopyTo(this);
            }
            else // add a When subelement to indicate that state should be added to this style
            {
                // With a condition, the included base values are wrapped in a new StyleWhen and
                // appended after the included Whens, so they apply only in that state. Example:
                // including a style whose Background is "#222" with a When condition yields a new
                // When carrying Background "#222" and a State parsed from that condition.
                StyleWhen newwhen = new StyleWhen(_loadcontext);
                s.CopyTo(newwhen);
                newwhen.State.Set(inc.When, support_negative: true);
                Whens.Add(newwhen);
            }
        }

        /// <summary>
        /// Registers a named root in this context's StyleRootCache. A root without a name is not
        /// cached by this method.
        /// </summary>
        public void OnLoaded()
        {
            if (Name != null)
            {
                // A second style with the same name in the same context throws. The same name in a
                // parent context is allowed, because GetStyle searches nearest first.
                if (_loadcontext.StyleRootCache.ContainsKey(Name))
                {
                    throw new Exception("can't not have more than one style named: " + Name);
                }
                _loadcontext.StyleRootCache[Name] = this;
            }
        }

        /// <summary>
        /// True when any When's state includes hover, pressed or long-pressed according to
        /// ContainsPlus. GetStyles copies this flag onto the lookup.
        /// </summary>
        public bool NeedsHitTest
        {
            get
            {
                if (Whens != null)
                {
                    foreach (StyleWhen w in Whens)
                    {
                        if (w.State.ContainsPlus(WidgetState.Hover))
                        {
                            return true;
                        }
                        if (w.State.ContainsPlus(WidgetState.Pressed))
                        {
                            return true;
                        }
                        if (w.State.ContainsPlus(WidgetState.LongPressed))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Defines a few well-known styles.
        /// </summary>
        public static void InitDefaultStyles(LoadContext loadcontext)
        {
            // First maps each built-in widget type to a built-in style name through
            // DefaultStyle.OnLoaded, which writes DefaultStyleCache. The three text input types
            // share one style.
            new DefaultStyle(loadcontext) { __widgettype = "textinput", __stylename = "__builtin__default_textinput" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "passwordinput", __stylename = "__builtin__default_textinput" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "textarea", __stylename = "__builtin__default_textinput" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "window", __stylename = "__builtin__default_window" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "dialog", __stylename = "__builtin__default_dialog" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "popup", __stylename = "__builtin__default_popup" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "scrollbar", __stylename = "__builtin__default_scrollbar" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "wordlist", __stylename = "__builtin__default_wordlist" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "label", __stylename = "__builtin__default_label" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "list", __stylename = "__builtin__default_list" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "grid", __stylename = "__builtin__default_grid" }.OnLoaded();
            new DefaultStyle(loadcontext) { __widgettype = "pagegrid", __stylename = "__builtin__default_pagegrid" }.OnLoaded();

            // Then the built-in roots are stored straight into StyleRootCache, bypassing
            // OnLoaded's duplicate check, so a repeated call replaces them instead of throwing.
            loadcontext.StyleRootCache["__builtin__default_grid"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_grid",
                ScrollBarHandle = "#404040"
            };
            loadcontext.StyleRootCache["__builtin__default_list"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_list",
                ScrollBarHandle = "#404040"
            };
            loadcontext.StyleRootCache["__builtin__default_pagegrid"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_pagegrid",
                ScrollBarHandle = "#404040"
            };
            // Sets only its name. The window default therefore resolves but contributes no values,
            // and every getter falls through to later roots or its fallback.
            loadcontext.StyleRootCache["__builtin__default_window"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_window"
            };
            loadcontext.StyleRootCache["__builtin__default_dialog"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_dialog",
                Background = "#dddddd",
            };
            loadcontext.StyleRootCache["__builtin__default_popup"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_popup",
                Background = "#bbbbbb"
            };
            loadcontext.StyleRootCache["__builtin__default_textinput"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_textinput",
                Background = "#ffffdd",
                Font = "14-regular",
                Color = "#000000",
                InputEmptyColor = "#aaaaaa"
            };
            loadcontext.StyleRootCache["__builtin__default_scrollbar"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_scrollbar",
                ScrollBarBar = "#808080",
                ScrollBarHandle = "#ff2222"
            };
            loadcontext.StyleRootCache["__builtin__default_wordlist"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_wordlist",
                Alignment = "middleleft",
                Color = "#ffffff",
                Font = "14-regular",
                Wrap = true,
            };
            loadcontext.StyleRootCache["__builtin__default_label"] = new StyleRoot(loadcontext)
            {
                Name = "__builtin__default_label",
                Alignment = "middleleft",
                Color = "#ffffff",
                Font = "14-regular",
            };
        }

        /// <summary>
        /// Searches the given context and then each parent, nearest first. In each context it
        /// checks the cache (filled by OnLoaded and InitDefaultStyles) and then the loader's
        /// "style" registry. Returns null once the chain ends, including when loadcontext is null
        /// from the start.
        /// </summary>
        public static StyleRoot? GetStyle(LoadContext? loadcontext, string name)
        {
            while (loadcontext != null)
            {
                if (loadcontext.StyleRootCache.TryGetValue(name, out StyleRoot? sr))
                {
                    return sr;
                }

                if (loadcontext.BrooContext.TryGetObject("style", name, out object? o))
                {
                    return (StyleRoot)o;
                }

                loadcontext = loadcontext.Parent;
            }
            return null;
        }
    }

    /// <summary>
    /// A defaultstyle element that names the style applied to one widget type. Both of its
    /// attributes are marked Required.
    /// </summary>
    [ZendazoObject("defaultstyle", Toplevel = true, OnLoaded = "OnLoaded",
       InstantiationBehavior = InstantiationBehavior.Strict)]
    public class DefaultStyle
    {
        /// <summary>
        /// _style holds the style name and _for the widget type; both are set only through the
        /// write-only properties below.
        /// </summary>
        private readonly LoadContext _loadcontext;
        private string? _style;
        private string? _for;

        [ZendazoConstructor]
        public DefaultStyle(LoadContext loadcontext)
        {
            _loadcontext = loadcontext;
        }

        /// <summary>
        /// Same nearest-first context walk as StyleRoot.GetStyle, keyed by widget type. From the
        /// registry it returns the stored style name of the DefaultStyle object. Returns null when
        /// no context in the chain has an entry.
        /// </summary>
        public static string? GetDefaultStyle(LoadContext? loadcontext, string name)
        {
            while (loadcontext != null)
            {
                if (loadcontext.DefaultStyleCache.TryGetValue(name, out string? s))
                {
                    return s;
                }

                if (loadcontext.BrooContext.TryGetObject("defaultstyle", name, out object? o))
                {
                    return ((DefaultStyle)o)._style;
                }

                loadcontext = loadcontext.Parent;
            }
            return null;
        }

        /// <summary>
        /// Write-only binding for the "style" attribute; the name is resolved later, in GetStyles,
        /// not when it is set.
        /// </summary>
        [ZendazoProperty("style", Required = true)]
        public string? __stylename
        {
            set { _style = value; }
        }

        /// <summary>
        /// RegistryName makes the widget type the registry key, which is the name GetDefaultStyle
        /// passes to TryGetObject.
        /// </summary>
        [ZendazoProperty("forwidget", RegistryName = "defaultstyle", Required = true)]
        public string? __widgettype
        {
            set { _for = value; }
        }

        /// <summary>
        /// Writes the mapping into this context's cache. Unlike StyleRoot.OnLoaded there is no
        /// duplicate check, so a later defaultstyle for the same widget type replaces the earlier
        /// one.
        /// </summary>
        public void OnLoaded()
        {
            _loadcontext.DefaultStyleCache[_for!] = _style;
        }
    }
}
