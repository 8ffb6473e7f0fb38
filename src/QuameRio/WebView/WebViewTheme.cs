using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;

namespace QuameRio.WebView;

/// <summary>
/// The platform's current dark/light choice, delivered to every WebView integration as CSS
/// custom properties on the document root: <c>--zalsabex-<em>token</em></c> for each colour
/// token, plus the <c>zalsabexTheme</c> window-global, a <c>data-zalsabex-theme</c> attribute and a
/// <c>zalsabex-theme</c> event for pages that want to repaint canvas-drawn widgets.
/// </summary>
public static class WebViewTheme
{
    /// <summary>
    /// Guards _script, which Set may replace while another thread reads Script.
    /// </summary>
    private static readonly object _lock = new();

    /// <summary>
    /// The document-start theme script. Until <see cref="Set"/> is called it is what
    /// <see cref="Compose"/> emits for a light scheme with no colours.
    /// </summary>
    public static string Script
    {
        get { lock (_lock) return _script; }
    }

    /// <summary>
    /// Render the theme script for the given scheme and colours and store it for
    /// <see cref="Script"/>.
    /// </summary>
    /// <param name="isDark">The platform dark/light choice.</param>
    /// <param name="colors">
    /// Token → packed 0xAARRGGBB. Tokens that are not valid CSS custom-property suffixes are
    /// ignored.
    /// </param>
    public static void Set(bool isDark, IEnumerable<KeyValuePair<string, uint>> colors)
    {
        if (colors is null) throw new ArgumentNullException(nameof(colors));
        // Composed outside the lock; only the swap is locked.
        var script = Compose(isDark, colors);
        lock (_lock) _script = script;
    }

    /// <summary>
    /// The <see cref="Script"/> for (<paramref name="isDark"/>, <paramref name="colors"/>).
    /// </summary>
    internal static string Compose(bool isDark, IEnumerable<KeyValuePair<string, uint>> colors)
    {
        var js = new StringBuilder();
        js.Append("(function(){try{");
        js.Append("var t={dark:").Append(isDark ? "true" : "false").Append(",colors:{");
        var first = true;
        // An unexpected name that is not a valid CSS custom-property suffix is skipped.
        // Sorted ordinal for deterministic bytes.
        foreach (var kv in colors.OrderBy(c => c.Key, StringComparer.Ordinal))
        {
            // The key goes into a JS string and a CSS name without escaping, so only [A-Za-z0-9_-]
            // gets through.
            if (!IsCssName(kv.Key)) continue;
            if (!first) js.Append(',');
            first = false;
            js.Append('"').Append(kv.Key).Append("\":\"").Append(Css(kv.Value)).Append('"');
        }
        js.Append("}};");
        // Window-global theme record:
        js.Append("window.zalsabexTheme=t;");
        // Paint the overlay on the root now or, if there is no root element yet, on the next
        // ready-state change; then announce it with the zalsabex-theme event.
        js.Append("var a=function(){var r=document.documentElement;if(!r)return false;");
        js.Append("for(var k in t.colors)r.style.setProperty('--zalsabex-'+k,t.colors[k]);");
        js.Append("r.setAttribute('data-zalsabex-theme',t.dark?'dark':'light');");
        js.Append("try{window.dispatchEvent(new CustomEvent('zalsabex-theme',{detail:t}));}catch(e){}return true;};");
        // If there is no root yet, the theme is painted once on the next ready-state change.
        js.Append("if(!a())document.addEventListener('readystatechange',a,{once:true});");
        js.Append("}catch(e){}})();");
        return js.ToString();
    }

    private static bool IsCssName(string name) =>
        !string.IsNullOrEmpty(name) && name.All(c =>
            (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') ||
            (c >= '0' && c <= '9') || c == '-' || c == '_');

    /// <summary>Packed 0xAARRGGBB (System.Drawing component order) → a CSS color: opaque
    /// values stay hex, translucent ones become <c>rgba()</c>.</summary>
    internal static string Css(uint argb)
    {
        // 0x80FF0000 has a=128, r=255, g=0, b=0, which gives rgba(255,0,0,0.502); 0xFF102030 gives
        // #102030.
        var a = (argb >> 24) & 0xFF; var r = (argb >> 16) & 0xFF; var g = (argb >> 8) & 0xFF; var b = argb & 0xFF;
        return a == 255
            ? string.Format(CultureInfo.InvariantCulture, "#{0:x2}{1:x2}{2:x2}", r, g, b)
            : string.Format(CultureInfo.InvariantCulture, "rgba({0},{1},{2},{3})", r, g, b, Math.Round(a / 255.0, 3));
    }

    /// <summary>
    /// Initialised after _lock and the other statics in text order, so Script is never null.
    /// </summary>
    private static string _script = Compose(false, Array.Empty<KeyValuePair<string, uint>>());
}
