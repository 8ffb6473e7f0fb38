/*
 * Holds editable extension settings and the settings session they come from. ExtensionSettings
 * layers local changes over a base dictionary decoded from the broker's settings JSON and
 * serialises both back. BrooZalsabexApiSettings decodes that JSON into a settings object and a
 * flattened layout, sends saves and button presses, and reports invalidation. The two result
 * extensions decode the JSON returned by a save or a button press the same way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zendazo;
using Zendazo.Runtime;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Client
{
  /// <summary>
  /// The base dictionary is never written to. Every change lives in the overlay, which wins both on
  /// read and on serialisation.
  /// </summary>
  public class ExtensionSettings {

    Base.JDictionary settings;
    Base.JDictionary overlay = new Base.JDictionary ();

    public ExtensionSettings(Base.JDictionary settings) {
      this.settings = settings;
    }

    /// <summary>
    /// The overlay is checked first, then the base; a missing key and a stored null both come back
    /// as null.
    /// </summary>
    public object subscript_get(string name) {
      object val;

      val = overlay.GetOptObject (name);
      if (val != null)
        return val;

      val = settings.GetOptObject (name);
      if (val != null)
        return val;

      return null;
    }

    /// <summary>
    /// Setting null removes the key from the overlay only, so the base value shows through again
    /// rather than being cleared. Every set notifies the root of a change.
    /// </summary>
    public void subscript_set(string name, object val) {
      if (val == null)
        overlay.Remove (name);
      else
        overlay [name] = val;
      Client.RootBase.Instance.NotifyChanged (this);
    }

    /// <summary>
    /// Base entries are copied first, and overlay entries then overwrite them. Zendazo maps and
    /// lists are converted back to JSON, matched by exact type.
    /// </summary>
    public Base.JDictionary ToJSON() {
      Base.JDictionary d = new Base.JDictionary();
      foreach (var x in settings)
        d [x.Key] = x.Value;
      foreach (var x in overlay) {
        if (x.Value == null)
          d [x.Key] = x.Value;
        else if (x.Value.GetType () == typeof(ZendazoMap))
          d [x.Key] = BrooJSON.Convert ((ZendazoMap)x.Value);
        else if (x.Value.GetType () == typeof(ZendazoList))
          d [x.Key] = BrooJSON.Convert ((ZendazoList)x.Value);
        else
          d [x.Key] = x.Value;
      }
      return d;
    }
  }
  public class BrooZalsabexApiSettings {

    private Zalsabex.Broker.Api.ZalsabexApiSettings _api;
    private Action _invalidatedcb;

    public BrooZalsabexApiSettings(Zalsabex.Broker.Api.ZalsabexApiSettings api, Action invalidatedcb) {
      _api = api;
      _invalidatedcb = invalidatedcb;
      // The handler stays subscribed for this object's lifetime; whether it reaches the caller
      // depends on _invalidatedcb, which a real successful save clears.
      _api.Invalidated += ev_invalidated;
    }

    void ev_invalidated (Zalsabex.Broker.Api.ZalsabexApiSettings o) {
      if (_invalidatedcb != null)
        _invalidatedcb ();
    }

    /// <summary>
    /// Flattens a nested layout depth-first into one sequence, tagging each entry with its depth as
    /// a string and its parent's group id. subid counts every sibling, not only groups, so a
    /// group's id is the parent id plus a letter for its position. In [field, group], the group
    /// gets "B", and a group placed first inside it gets "BA". Top-level entries get no groupid.
    /// </summary>
    public static IEnumerable<object> flatten (Base.JList l, int indent = 0, string groupid = null) {
      byte subid = 65;  // ASCII "A"
      foreach (var o in from x in l select x.ToJDictionary ()) {
        o ["indent"] = indent.ToString ();
        if (groupid != null)
          o ["groupid"] = groupid;
        if (o.GetString ("type") == "group") {
          o ["id"] = groupid + Convert.ToChar (subid);
          yield return o;
          foreach (var i in flatten (o.GetList ("items"), indent + 1, groupid + Convert.ToChar(subid)))
            yield return i;
        } else {
          yield return o;
        }
        subid++;
      }
    }

    public ZendazoList property_layout {
      get {
        var l = Base.JSON.JsonDecode (_api.SettingsJson).
            GetList("layout");
        return BrooJSON.Convert (new Base.JList (flatten (l)));
      }
    }

    /// <summary>
    /// Decoded from SettingsJson on every read, so each read returns a new ExtensionSettings, and
    /// changes made on one are not seen through another; the same instance has to be passed to
    /// save.
    /// </summary>
    public ExtensionSettings property_settings {
      get {
        var l = Base.JSON.JsonDecode (_api.SettingsJson).
              GetObject("values");
        return new ExtensionSettings(l.ToJDictionary());
      }
    }

    /// <summary>
    /// Sends {"values": merged settings, "feedback": ...} as one-line JSON. After a successful save
    /// that is not a dry run, the invalidation callback is dropped.
    /// </summary>
    public void method_save (ExtensionSettings settings, ZendazoMap feedback, bool is_dry_run, Action<string, ZalsabexApiSettingsSaveResult> cb) {
      var d = new Base.JDictionary ();
      d ["values"] = settings.ToJSON ();
      if (feedback != null)
        d ["feedback"] = BrooJSON.Convert (feedback);
      _api.SaveSettings (d.ToOneLine (), is_dry_run, result => {
        if (!is_dry_run && result.IsSuccess)
          _invalidatedcb = null;
        cb (result.Status, result.IsSuccess ? result.Value : null);
      });
    }

    /// <summary>
    /// Unlike save, this sends the merged settings on their own, not wrapped under "values".
    /// </summary>
    public void method_button_press (string buttonid, ExtensionSettings settings, Action<string, Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult> cb) {
      _api.ButtonPress (buttonid, settings.ToJSON().ToOneLine(), result => {
        cb (result.Status, 
            result.IsSuccess ? result.Value : null);
      });
    }

    public void method_discard () {
      _api.Destroy ();
    }
  }

  [Extension (typeof (Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult)), ExposeProperty("is_success", "IsSuccess"),
   ExposeProperty("errors", "Errors")]
  public static class brooexposure_BROKERZalsabexApiSettingsSaveResult {
    public static ExtensionSettings property_get_settings(Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult o) {
      var l = Base.JSON.JsonDecode (o.SettingsJson).
            GetObject("values");
      return new ExtensionSettings(l.ToJDictionary());
    }
    public static ZendazoList property_get_layout(Zalsabex.Broker.Api.ZalsabexApiSettingsSaveResult o) {
      var l = Base.JSON.JsonDecode (o.SettingsJson).
            GetList("layout");
      return BrooJSON.Convert(new Base.JList(BrooZalsabexApiSettings.flatten(l)));
    }
  }

  [Extension (typeof (Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult)), ExposeProperty("is_success", "IsSuccess"),
   ExposeProperty("errors", "Errors"),
   ExposeProperty("message", "Message")
  ]
  public static class brooexposure_BROKERZalsabexApiSettingsButtonPressResult {
    public static ExtensionSettings property_get_settings(Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult o) {
      var l = Base.JSON.JsonDecode (o.SettingsJson).
            GetObject("values");
      return new ExtensionSettings(l.ToJDictionary());
    }
    public static ZendazoList property_get_layout(Zalsabex.Broker.Api.ZalsabexApiSettingsButtonPressResult o) {
      var l = Base.JSON.JsonDecode (o.SettingsJson).
            GetList("layout");
      return BrooJSON.Convert(new Base.JList(BrooZalsabexApiSettings.flatten(l)));
    }
  }
}
