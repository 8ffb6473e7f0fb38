/*
 * Mirrors the volume controls an extension publishes on a service as local VolumeControl objects,
 * and registers them with the transport's external-controls registry. The constructor subscribes
 * with subscribe_controls. A Subscribed reply adds every listed control, and a Changed reply
 * applies added, removed and changed controls in that order, matched on control_key. Each
 * VolumeControl holds the last reported state and only sends set_mute and set_volume requests.
 * Dispose runs on client disconnect or extension unregistration; it unregisters every control and
 * empties the list.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Transport;
using Zalsabex.JSONExtensions;
using Base;

namespace Zalsabex.Broker.ZalsabexApi
{
  public class VolumeServiceConsumer
  {
    public class VolumeControl : IExternalVolumeControl, IVolumeControl
    {
      public VolumeControl(Extension extension, string service, string key, JDictionary state)
      {
        _extension        = extension;
        _service          = service;
        _key              = key;
        _extension_displayname = extension.DisplayName;
        _extension_publisher   = extension.Publisher;
        // Prefixing the key with the extension token keeps equal keys from different extensions
        // distinct; for example, token "abc" and key "1" give "abc:1".
        _uniqueid         = extension.Token + ":" + _key;
        // notify is false here because no handler can be attached while the object is still being
        // constructed.
        Update(state, false);
      }

      public void Update(JDictionary state, bool notify = true)
      {
        // An unknown volume_type throws before any field changes, so a rejected update keeps the
        // earlier state.
        switch (state.GetString("volume_type"))
        {
          case "number":
            _type = VolumeControlType.Other; break;

          case "db":
            _type = VolumeControlType.DigitalAttenuationDb; break;

          case "incremental":
            _type = VolumeControlType.Incremental; break;

          default:
            throw new Exception("invalid volume type");
        }

        // Missing numeric fields default to 0.0 and a missing is_muted defaults to false, while
        // display_name is read with GetString rather than an optional getter.
        _min         = state.GetOptDouble("volume_min") ?? 0.0;
        _max         = state.GetOptDouble("volume_max") ?? 0.0;
        _step        = state.GetOptDouble("volume_step") ?? 0.0;
        _volume      = state.GetOptDouble("volume_value") ?? 0.0;
        _is_muted    = state.GetOptBool("is_muted") ?? false;
        _displayname = state.GetString("display_name");

        if (notify)
          ChangedEvent.Invoke(h=>h.Invoke(this));
      }
      public VolumeControlType Type => _type;
      public double MinVolume => _min;
      public double MaxVolume => _max;
      public double Volume => _volume;
      public double VolumeStep => _step;
      public bool IsMuted => _is_muted;
      public event Action<IVolumeControl> Changed {
        add { ChangedEvent.Add(value); }
        remove { ChangedEvent.Remove(value); }
      }

      public string ExtensionDisplayName => _extension_displayname;
      public string ExtensionPublisher   => _extension_publisher;
      public string DisplayName => _displayname;
      public string UniqueId => _uniqueid;

      internal string Key => _key;

      Extension   _extension;
      string      _service;
      string      _key;
      string      _uniqueid;

      string      _extension_displayname;
      string      _extension_publisher;
      string      _displayname;

      VolumeControlType _type;
      double      _min;
      double      _max;
      double      _volume;
      double      _step;
      bool        _is_muted;

      /// <summary>
      /// These methods only send requests; the local state changes only when the service reports
      /// back through a Changed reply that reaches Update.
      /// </summary>
      public void ToggleMute()
      {
        _extension.Client.SendRequest(_service, "set_mute", new JDictionary {
            { "control_key",  _key },
            { "mode",         "toggle" }
        });
      }

      public void SetMute(bool mute)
      {
        _extension.Client.SendRequest(_service, "set_mute", new JDictionary {
            { "control_key",  _key },
            { "mode",         mute ? "on" : "off" }
        });
      }

      public void SetVolume(double volume)
      {
        _extension.Client.SendRequest(_service, "set_volume", new JDictionary {
            { "control_key",  _key },
            { "mode",         "absolute" },
            { "value",        volume }
        });
      }

      /// <summary>
      /// Same request as SetVolume, but with mode "relative", so value is sent as a change rather
      /// than a target level.
      /// </summary>
      public void IncrementVolume(double volume)
      {
        _extension.Client.SendRequest(_service, "set_volume", new JDictionary {
            { "control_key",  _key },
            { "mode",         "relative" },
            { "value",        volume }
        });
      }

      CallingThreadEvent<Action<IVolumeControl>> ChangedEvent;
    }

    /// <summary>
    /// A linear search on control_key. An existing control is updated in place and keeps its
    /// registration, so each key is registered only once.
    /// </summary>
    void AddOrUpdate(JDictionary control)
    {
      var key = control.GetString("control_key");

      foreach (var vc in _controls)
      {
        if (vc.Key == key)
        {
          vc.Update(control);
          return;
        }
      }

      var new_control = new VolumeControl(_extension, _service, key, control);

      _controls.Add(new_control);
      _state.Transport.ExternalControls.RegisterExternalVolumeControl(new_control);
    }

    void Remove(string key)
    {
      foreach (var vc in _controls)
      {
        if (vc.Key == key)
        {
          _state.Transport.ExternalControls.UnregisterExternalVolumeControl(vc);
          // Returning right after Remove ends the foreach before it touches the modified list; an
          // unknown key is silently ignored.
          _controls.Remove(vc);
          return;
        }
      }
    }

    readonly State        _state;
    readonly Extension    _extension;
    readonly string       _service;
    
    /// <summary>
    /// Every entry here is also registered with ExternalControls until Remove or Dispose takes it
    /// out.
    /// </summary>
    List<VolumeControl>   _controls = new List<VolumeControl>();

    public VolumeServiceConsumer(State state, Extension extension, string service)
    {
      _state      = state;
      _extension  = extension;
      _service    = service;

      _extension.Client.SendRequest(_service, "subscribe_controls", new JDictionary {
        { "subscription_key", ApiUtils.GenerateSubscriptionKey() }
      }, (name,json,isfinal) =>
      {
        // The callback runs once per reply from the extension, so this switch handles the initial
        // Subscribed reply and every later Changed reply.
        try
        {
          switch (name)
          {
            case "Subscribed":
            {
              foreach (JDictionary control in json.GetList("controls"))
                AddOrUpdate(control);
              break;
            }

            case "Changed":
            {
              // The passes run in order: added, removed, changed. A key listed as both removed and
              // changed in one reply ends up re-created by the changed pass, because AddOrUpdate
              // adds controls it cannot find.
              if (json.ContainsKey("controls_added"))
              {
                foreach (JDictionary control in json.GetList("controls_added"))
                  AddOrUpdate(control);
              }

              if (json.ContainsKey("controls_removed"))
              {
                foreach (var control in json.GetStringList("controls_removed"))
                  Remove(control);
              }

              if (json.ContainsKey("controls_changed"))
              {
                foreach (JDictionary control in json.GetList("controls_changed"))
                  AddOrUpdate(control);
              }

              break;
            }
          }
        }
        catch (JSONException e)
        {
          // Only JSONException is caught. It stops the rest of that reply, and controls already
          // applied from it stay in place.
          Log.WriteWarning("Invalid JSON from extension: " + e.Message);
        }
      });

      /* Unsubscribe is not needed, if the extension disconnects by any means, the subscription is already gone */
      _extension.Client.Disconnected += () => Dispose();
        
      /* Unregistered means extension request to unregister, so send it up before we go! */
      _extension.Unregistered += () => Dispose();
    }

    /// <summary>
    /// If both Disconnected and Unregistered fire, the second call finds the list already empty and
    /// does nothing.
    /// </summary>
    public void Dispose()
    {
      foreach (var vc in _controls)
        _state.Transport.ExternalControls.UnregisterExternalVolumeControl(vc);
      
      _controls.Clear();
    }
  }
}
