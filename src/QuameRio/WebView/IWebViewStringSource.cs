namespace QuameRio.WebView;

/// <summary>The app's string table as web views read it: the translation of a key, at a version (1 unless the key asks for another, as "Close#2" does).</summary>
public interface IWebViewStringSource
{
    string Lookup(string key, int version);
}
