/*
 * Keeps external volume and source controls keyed by unique id, and joins controls that register
 * live with descriptions saved in the module config. The constructor loads the saved data into
 * _data once; it holds one list per kind. NotifyExternal*InUse writes an entry's JSON into that
 * data and saves all of it. TryGetExternal* falls back to a saved entry when no control with that
 * id is known, and caches it without a live control. Each published DataList lists only the
 * entries whose live control is set. The register and unregister calls do their work inside
 * lambdas passed to SharedState<TransportThread>.Post.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using Zalsabex.JSONExtensions;
using Zalsabex.Concurrency;

using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport;

public class ExternalControls
{
  public ExternalControls(Module module)
  {
    _module = module;
    // When loading fails, both keys start as empty lists, so the later casts and GetList calls
    // still find them.
    if (!_module.Config.TryLoadExternalControlsData(out _data))
    {
      _data = new JDictionary
      {
        { "volume_controls", new JList() },
        { "source_controls", new JList() }
      };
    }       
  }

  public DataList<Api.ExternalVolumeControl> ExternalVolumeControls => _api_ext_volumecontrols;

  public void RegisterExternalVolumeControl(IExternalVolumeControl ivc)
  {
    SharedState<TransportThread>.Post(() => {
      // An existing entry, whether from an earlier registration or from saved data, is reused and
      // only its live control is swapped. That keeps the same object in the dictionary and raises
      // Changed only if the control differs.
      if (_volumecontrols.TryGetValue(ivc.UniqueId, out var evc))
      {
        evc.SetVolumeControl(ivc);
      }
      else
      {
        evc = new ExternalVolumeControl(ivc);
        _volumecontrols[evc.UniqueId] = evc;
      }
      _UpdateVolumeControls();
    });
  }

  public void UnregisterExternalVolumeControl(IExternalVolumeControl ivc)
  {
    SharedState<TransportThread>.Post(() => {
      // Unregistering leaves the entry in the dictionary with a null live control. That drops it
      // from the published list but TryGet can still find it. An unknown id only triggers the
      // refresh.
      if (_volumecontrols.TryGetValue(ivc.UniqueId, out var evc))
      {
        evc.SetVolumeControl(null);
      }
      _UpdateVolumeControls();
    });
  }

  public void NotifyExternalVolumeControlInUse(string unique_id)
  {
    if (_volumecontrols.TryGetValue(unique_id, out var evc))
    {
      // Removing before adding leaves one entry per id and moves it to the end. For example, saved
      // ids [a, b] become [b, a] after notifying a. An id missing from _volumecontrols changes and
      // saves nothing.
      var volume_controls = (List<object>) _data["volume_controls"];
      volume_controls.RemoveAll(x => x.GetString("unique_id") == unique_id);
      volume_controls.Add(evc.ToJson());
      _module.Config.SaveExternalControlsData(_data);
    }
  }

  public bool TryGetExternalVolumeControl(string uniqueid, out ExternalVolumeControl evc)
  {
    if (_volumecontrols.TryGetValue(uniqueid, out evc))
    {
      return true;
    }

    // The first saved item with a matching unique_id that is a JDictionary becomes an entry with
    // no live control. It is cached so later lookups hit the dictionary.
    if (_data.GetList("volume_controls")
             .Where(x => x.GetString("unique_id") == uniqueid)
             .FirstOrDefault()
        is JDictionary jd)
    {
      evc = new ExternalVolumeControl(jd);
      _volumecontrols[evc.UniqueId] = evc;
      // The new entry has a null VolumeControl, so this refresh leaves it out of the published
      // list. It shows up only after a registration with the same id sets its control.
      _UpdateVolumeControls();
      return true;
    }

    evc = null;
    return false;
  }

  void _UpdateVolumeControls()
  {
    // The published list is rebuilt whole from the dictionary each time, not patched per entry.
    _api_ext_volumecontrols.Replace(_volumecontrols.Values.Where(x => x.VolumeControl != null).Select(x => x));
  }

  public DataList<Api.ExternalSourceControl> ExternalSourceControls => _api_ext_sourcecontrols;

  public void RegisterExternalSourceControl(IExternalSourceControl ivc)
  {
    SharedState<TransportThread>.Post(() => {
      if (_sourcecontrols.TryGetValue(ivc.UniqueId, out var evc))
      {
        evc.SetSourceControl(ivc);
      }
      else
      {
        // A first registration for an id creates the entry with its live control already set.
        evc = new ExternalSourceControl(ivc);
        _sourcecontrols[evc.UniqueId] = evc;
      }
      _UpdateSourceControls();
    });
  }

  public void UnregisterExternalSourceControl(IExternalSourceControl ivc)
  {
    SharedState<TransportThread>.Post(() => {
      if (_sourcecontrols.TryGetValue(ivc.UniqueId, out var evc))
      {
        evc.SetSourceControl(null);
      }
      _UpdateSourceControls();
    });
  }

  public void NotifyExternalSourceControlInUse(string unique_id)
  {
    // Same persistence rule as the volume side: at most one saved entry per id, moved to the end,
    // and nothing saved for unknown ids.
    if (_sourcecontrols.TryGetValue(unique_id, out var evc))
    {
      var source_controls = (List<object>) _data["source_controls"];
      source_controls.RemoveAll(x => x.GetString("unique_id") == unique_id);
      source_controls.Add(evc.ToJson());
      _module.Config.SaveExternalControlsData(_data);
    }
  }

  public bool TryGetExternalSourceControl(string uniqueid, out ExternalSourceControl evc)
  {
    if (_sourcecontrols.TryGetValue(uniqueid, out evc))
    {
      return true;
    }

    if (_data.GetList("source_controls")
             .Where(x => x.GetString("unique_id") == uniqueid)
             .FirstOrDefault()
        is JDictionary jd)
    {
      // As with volume controls, a saved entry is cached with a null SourceControl and stays out
      // of ExternalSourceControls until a registration supplies one.
      evc = new ExternalSourceControl(jd);
      _sourcecontrols[evc.UniqueId] = evc;
      _UpdateSourceControls();
      return true;
    }

    evc = null;
    return false;
  }

  void _UpdateSourceControls()
  {
    _api_ext_sourcecontrols.Replace(_sourcecontrols.Values.Where(x => x.SourceControl != null).Select(x => x));
  }

  /// <summary>
  /// Entries stay here once added, including unregistered and saved-only ones. Only the published
  /// lists filter by live control.
  /// </summary>
  Dictionary<string, ExternalVolumeControl> _volumecontrols = new Dictionary<string, ExternalVolumeControl>();
  SharedList<Api.ExternalVolumeControl, TransportThread> _api_ext_volumecontrols = new SharedList<Api.ExternalVolumeControl, TransportThread>();

  Dictionary<string, ExternalSourceControl> _sourcecontrols = new Dictionary<string, ExternalSourceControl>();
  SharedList<Api.ExternalSourceControl, TransportThread> _api_ext_sourcecontrols = new SharedList<Api.ExternalSourceControl, TransportThread>();

  readonly Module _module;
  /// <summary>
  /// Holds the "volume_controls" and "source_controls" lists that the Notify methods rewrite and
  /// save whole.
  /// </summary>
  JDictionary _data;
}

/// <summary>
/// Describes one volume control with four fixed strings plus a live control that can be swapped.
/// Instances built from saved JSON start with no live control.
/// </summary>
public class ExternalVolumeControl : SharedObject<ExternalVolumeControl, TransportThread>, Api.ExternalVolumeControl
{
  public ExternalVolumeControl(IExternalVolumeControl volumecontrol)
  {
    _extension_displayname = volumecontrol.ExtensionDisplayName;
    _extension_publisher = volumecontrol.ExtensionPublisher;
    _displayname = volumecontrol.DisplayName;
    _uniqueid = volumecontrol.UniqueId;
    _volumecontrol = volumecontrol;
  }

  public override int GetHashCode()
  {
    return _uniqueid.GetHashCode();
  }
 
  /// <summary>
  /// Equality and hash use only the unique id, so two instances with the same id match whatever
  /// live control each holds.
  /// </summary>
  public override bool Equals(object other)
  {
    if (other is ExternalVolumeControl evc)
    {
      return evc._uniqueid == _uniqueid;
    }
    return false;
  }

  public ExternalVolumeControl(JDictionary jd)
  {
    _extension_displayname = jd.GetString("extension_display_name");
    _extension_publisher = jd.GetString("extension_publisher");
    _displayname = jd.GetString("display_name");
    _uniqueid = jd.GetString("unique_id");
  }

  /// <summary>
  /// MemberwiseClone is shallow, so the copy shares the same live control reference and strings.
  /// </summary>
  protected override ExternalVolumeControl Copy()
  {
    return (ExternalVolumeControl) this.MemberwiseClone();
  }

  /// <summary>
  /// The keys match those read by the JDictionary constructor, so the description round-trips. The
  /// live control is never saved.
  /// </summary>
  public JDictionary ToJson()
  {
    return new JDictionary {
      { "display_name", _displayname },
      { "extension_display_name", _extension_displayname },
      { "extension_publisher", _extension_publisher },
      { "unique_id", _uniqueid }
    };
  }

  public string UniqueId => Read(self => self._uniqueid);
  public string DisplayName => Read(self => self._displayname);
  public string ExtensionDisplayName => Read(self => self._extension_displayname);
  public string ExtensionPublisher => Read(self => self._extension_publisher);

  public IExternalVolumeControl VolumeControl => Read(self => self._volumecontrol);

  readonly string _extension_displayname;
  readonly string _extension_publisher;
  readonly string _displayname;
  readonly string _uniqueid;
  IExternalVolumeControl _volumecontrol;

  /// <summary>
  /// For interface types, == compares references, so setting the same control again does nothing
  /// and raises no Changed event.
  /// </summary>
  internal void SetVolumeControl(IExternalVolumeControl volumecontrol)
  {
    if (_volumecontrol == volumecontrol)
    {
      return;
    }

    WriteBarrier();
    _volumecontrol = volumecontrol;
    OnChanged();
  }

  public event Action<Api.ExternalVolumeControl> Changed
  {
    add => AddHandler(ChangedEvent, value);
    remove => RemoveHandler(ChangedEvent, value);
  }

  /// <summary>
  /// Static, so one event key serves all instances. Handlers are attached per instance through
  /// AddHandler with this key.
  /// </summary>
  private static Event<Action<Api.ExternalVolumeControl>> ChangedEvent = new Event<Action<Api.ExternalVolumeControl>>();

  internal void OnChanged()
  {
    FireEvent(ChangedEvent, h => h(this));
  }
}

/// <summary>
/// Mirrors the volume control class but does not override Equals or GetHashCode, so instances
/// compare by reference.
/// </summary>
public class ExternalSourceControl : SharedObject<ExternalSourceControl, TransportThread>, Api.ExternalSourceControl
{
  public ExternalSourceControl(IExternalSourceControl sourcecontrol)
  {
    _extension_displayname = sourcecontrol.ExtensionDisplayName;
    _extension_publisher = sourcecontrol.ExtensionPublisher;
    _displayname = sourcecontrol.DisplayName;
    _uniqueid = sourcecontrol.UniqueId;
    _sourcecontrol = sourcecontrol;
  }

  public ExternalSourceControl(JDictionary jd)
  {
    _extension_displayname = jd.GetString("extension_display_name");
    _extension_publisher = jd.GetString("extension_publisher");
    _displayname = jd.GetString("display_name");
    _uniqueid = jd.GetString("unique_id");
  }

  protected override ExternalSourceControl Copy()
  {
    return (ExternalSourceControl) this.MemberwiseClone();
  }

  public JDictionary ToJson()
  {
    return new JDictionary {
      { "display_name", _displayname },
      { "extension_display_name", _extension_displayname },
      { "extension_publisher", _extension_publisher },
      { "unique_id", _uniqueid }
    };
  }

  public string UniqueId => Read(self => self._uniqueid);
  public string DisplayName => Read(self => self._displayname);
  public string ExtensionDisplayName => Read(self => self._extension_displayname);
  public string ExtensionPublisher => Read(self => self._extension_publisher);

  public IExternalSourceControl SourceControl => Read(self => self._sourcecontrol);

  readonly string _extension_displayname;
  readonly string _extension_publisher;
  readonly string _displayname;
  readonly string _uniqueid;
  IExternalSourceControl _sourcecontrol;

  /// <summary>
  /// Same as SetVolumeControl: returns early for the identical reference, otherwise calls
  /// WriteBarrier, assigns and fires Changed.
  /// </summary>
  internal void SetSourceControl(IExternalSourceControl sourcecontrol)
  {
    if (_sourcecontrol == sourcecontrol)
    {
      return;
    }

    WriteBarrier();
    _sourcecontrol = sourcecontrol;
    OnChanged();
  }

  public event Action<Api.ExternalSourceControl> Changed
  {
    add => AddHandler(ChangedEvent, value);
    remove => RemoveHandler(ChangedEvent, value);
  }

  private static Event<Action<Api.ExternalSourceControl>> ChangedEvent = new Event<Action<Api.ExternalSourceControl>>();

  internal void OnChanged()
  {
    FireEvent(ChangedEvent, h => h(this));
  }
}
