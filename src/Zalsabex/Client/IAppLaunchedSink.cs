namespace Zalsabex.Client;

using System.Collections.Generic;

/// <summary>
/// Sink for reporting cross-platform details about the running system
/// </summary>
public interface IAppLaunchedSink
{
    /// <summary>
    /// Keys are chosen by the caller; each setter records one typed value per key.
    /// </summary>
    void SetString(string key, string value);
    void SetInteger(string key, long value);
    void SetBoolean(string key, bool value);
    void SetStrings(string key, List<string> value);
}
