/*
 * Holds an extension's settings as JSON. SaveSettings can run as a dry run, and ButtonPress sends
 * a button id together with the current JSON. Invalidated is a separate event from Changed, and
 * Destroy is part of the contract.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface ZalsabexApiSettings
  {
    string SettingsJson {get;}
    void SaveSettings (string settings_json, bool is_dry_run, Base.ResultCallback<ZalsabexApiSettingsSaveResult> cb_result);
    void ButtonPress (string buttonid, string settings_json, Base.ResultCallback<ZalsabexApiSettingsButtonPressResult> cb_result);
    event Action<ZalsabexApiSettings> Changed;
    event Action<ZalsabexApiSettings> Invalidated;
    void Destroy ();
  }
}
