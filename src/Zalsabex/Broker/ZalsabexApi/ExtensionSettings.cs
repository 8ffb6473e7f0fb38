/*
 * Keeps a local copy of an extension service's settings in step through a subscription, and
 * forwards save and button-press requests to that service. Subscribe sends subscribe_settings with
 * a per-instance key. Each Subscribed or Changed reply replaces the stored settings dictionary,
 * and _Update re-encodes it and raises Changed only when the JSON text differs. SaveSettings and
 * ButtonPress run through Post, decode the caller's JSON, send the request and post a result
 * object back to the caller's ClientContext. Destroy posts an unsubscribe with the same key.
 */
using System;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.Broker.ZalsabexApi
{
  public class ExtensionSettings : SharedObject<ExtensionSettings, ZalsabexApiThread>, ZalsabexApiSettings
  {
    /// <summary>
    /// _ext supplies the client connection for every request, and _service names the target service
    /// in each one.
    /// </summary>
    Extension    _ext;
    string       _service;

    /// <summary>
    /// The last JSON text encoded from _settings; _Update compares against it to detect real
    /// changes, and SettingsJson exposes it.
    /// </summary>
    string       _settings_json;
    JDictionary  _settings;

    /// <summary>
    /// Generated once per instance so that subscribe_settings and unsubscribe_settings carry the
    /// same key.
    /// </summary>
    string       _settings_subkey = ApiUtils.GenerateSubscriptionKey();

    public ExtensionSettings(Extension ext, string service)
    {
      _service = service;
      _ext     = ext;
    }

    protected override ExtensionSettings Copy()
    {
      // MemberwiseClone is shallow, so the copy shares the same _settings dictionary and _ext
      // reference.
      return (ExtensionSettings) MemberwiseClone();
    }

    public string SettingsJson
    {
      // Stays null until a subscription reply has supplied a settings dictionary.
      get { return Read(self => self._settings_json); }
    }

    /// <summary>
    /// Raises no Changed event when a Changed reply encodes to the same text as before; a null
    /// _settings leaves everything as it was.
    /// </summary>
    void _Update()
    {
      bool changed = false;

      if (_settings != null)
      {
        var s = JSON.JsonEncode(_settings);
        if (s != _settings_json)
        {
          WriteBarrier();
          _settings_json = s;
          changed = true;
        }
      }
      
      if (changed)
        OnChanged();
    }

    public void SaveSettings(string settings_json, bool is_dry_run, ResultCallback<ZalsabexApiSettingsSaveResult> cb_result)
    {
      // Decoding and sending happen inside Post; each reply is handed back through clientcx.Post
      // so cb_result runs on the caller's context.
      Post(delegate(ClientContext clientcx) {
        var settings = JSON.JsonDecode(settings_json);
        _ext.Client.SendRequest(_service, "save_settings", new JDictionary {
            { "settings",   settings },
            { "is_dry_run", is_dry_run }
        }, delegate(string status, JDictionary content, bool isfinal) {
            // Both "Success" and "NotValid" produce a result that echoes the service's settings as
            // JSON when present, else null; any other status is logged and reported as
            // UnexpectedError.
            if (status == "Success")
            {
              var result    = new ZalsabexApiSettingsSaveResult();
              result.IsSuccess  = true;
              result.SettingsJson = content.ContainsKey("settings") ? JSON.JsonEncode(content["settings"]) : null;

              clientcx.Post( ()=>cb_result.Invoke(result) );
            }
            else if (status == "NotValid")
            {
              var result    = new ZalsabexApiSettingsSaveResult();
              result.IsSuccess  = false;
              // Validation errors are read only on a NotValid reply.
              result.Errors     = content.GetStringList("errors");
              result.SettingsJson = content.ContainsKey("settings") ? JSON.JsonEncode(content["settings"]) : null;

              clientcx.Post( ()=>cb_result.Invoke(result) );
            }
            else
            {
              Log.WriteWarning("[roonapi/settings] invalid save settings response");
              clientcx.Post( ()=>cb_result.Invoke(Status.UnexpectedError) );
            }
          } );
      });
    }

    public void ButtonPress(string buttonid, string settings_json, ResultCallback<ZalsabexApiSettingsButtonPressResult> cb_result)
    {
      Post(delegate(ClientContext clientcx) {
        // Same flow as SaveSettings, but the expected statuses are "Success" and "Failed", and a
        // success may carry an optional message.
        _ext.Client.SendRequest(_service, "button_press", new JDictionary {
            { "button_id",  buttonid },
            { "settings",   JSON.JsonDecode(settings_json) }
        }, delegate(string status, JDictionary content, bool isfinal) {
            if (status == "Success")
            {
              var result = new ZalsabexApiSettingsButtonPressResult();
              result.IsSuccess = true;
              result.Message   = content.GetOptString("message");
              result.SettingsJson = content.ContainsKey("settings") ? JSON.JsonEncode(content["settings"]) : null;

              clientcx.Post(()=>cb_result.Invoke(result));
            }
            else if (status == "Failed")
            {
              var result = new ZalsabexApiSettingsButtonPressResult();
              result.IsSuccess = false;
              result.Errors   = content.GetStringList("errors");
              result.SettingsJson = content.ContainsKey("settings") ? JSON.JsonEncode(content["settings"]) : null;

              clientcx.Post(()=>cb_result.Invoke(result));
            }
            else
            {
              Log.WriteWarning("[roonapi/settings] invalid button press response");
              clientcx.Post(()=>cb_result.Invoke(Status.UnexpectedError));
            }

        } );
      } );
    }

    /// <summary>
    /// Sent directly, not through Post. The callback can fire many times: once with Subscribed,
    /// then once per Changed update. Any other status is ignored and cb_result is never invoked.
    /// </summary>
    internal void Subscribe(ResultCallback cb_result)
    {
      _ext.Client.SendRequest(_service, "subscribe_settings", new JDictionary {
          { "subscription_key", _settings_subkey }
      }, delegate(string status,JDictionary content,bool isfinal)
      {
        if (status == "Subscribed")
        {
          // If the value is not a dictionary, the previous settings are kept. cb_result runs
          // before _Update, so the caller learns of success before Changed fires.
          _settings = content.GetObject("settings") as JDictionary ?? _settings;
          cb_result.Invoke(Status.Success);

          _Update();
        }
        else if (status == "Changed")
        {
          _settings = content.GetOptObject("settings") as JDictionary ?? _settings;
          _Update();
          // Invalidated fires on every Changed reply, even when _Update found identical text and
          // raised no Changed.
          OnInvalidated();
        }
      });
    }

    public void Destroy()
    {
      Post(() => {
          // No callback is passed, so the unsubscribe reply is not handled.
          _ext.Client.SendRequest(_service, "unsubscribe_settings", new JDictionary {
              { "subscription_key", _settings_subkey }
          });
      });
    }

    /// <summary>
    /// Static, so shared by all instances; each firing passes this instance to the handler.
    /// </summary>
    static Event<Action<ZalsabexApiSettings>> InvalidatedEvent = new Event<Action<ZalsabexApiSettings>>();
    static Event<Action<ZalsabexApiSettings>> ChangedEvent = new Event<Action<ZalsabexApiSettings>>();
   
    public void OnInvalidated()
    {
      FireEvent(InvalidatedEvent, h=>h.Invoke(this));
    }
    public event Action<ZalsabexApiSettings> Invalidated {
      add { AddHandler(InvalidatedEvent, value); }
      remove { RemoveHandler(InvalidatedEvent, value); }
    }

    public void OnChanged()
    {
      FireEvent(ChangedEvent, h=>h.Invoke(this));
    }
    public event Action<ZalsabexApiSettings> Changed {
      add { AddHandler(ChangedEvent, value); }
      remove { RemoveHandler(ChangedEvent, value); }
    }
  }
}
