/*
 * Subscribes to an extension's source control service and mirrors every control it reports as a
 * SourceControl registered with the transport's external controls. The constructor sends
 * subscribe_controls. The Subscribed reply adds each listed control, and later Changed replies
 * add, remove or update controls by control key. Each SourceControl keeps the latest status,
 * raises Changed on updates and raises LostSource when it leaves the selected state, while its
 * Standby and ConvenienceSwitch calls send requests back to the extension. When the extension
 * client disconnects or the extension is unregistered, all controls are unregistered and dropped.
 */
using System;
using System.Collections.Generic;
using Zalsabex;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

#pragma warning disable 163, 78
namespace Zalsabex.Broker.ZalsabexApi
{
    public class SourceServiceConsumer
    {
        /// <summary>
        /// Proxy for one control on the extension side, known to the extension by its control key
        /// and to the rest of the broker by UniqueId.
        /// </summary>
        public class SourceControl : Transport.IExternalSourceControl
        {
            Extension _extension;
            string _service;
            string _key;
            string _uniqueid;
            string _extension_displayname;
            string _extension_publisher;
            string _displayname;
            bool _supportsstandby;
            Transport.SourceControlStatus _status;
            /// <summary>
            /// Status seen on the previous Update; it starts Indeterminate so the constructor's
            /// first Update never raises LostSource.
            /// </summary>
            Transport.SourceControlStatus _last_status;
            CallingThreadEvent<Action<Transport.ISourceControl, string>> LostSourceEvent = new();
            CallingThreadEvent<Action<Transport.ISourceControl>> ChangedEvent = new();

            public SourceControl(Extension extension, string service, string key, JDictionary state)
            {
                _extension = extension;
                _service = service;
                _key = key;
                _extension_displayname = extension.DisplayName;
                _extension_publisher = extension.Publisher;
                // Prefixes the key with the extension token so equal keys from extensions with
                // different tokens give different ids; token "t1" and key "k" give "t1:k".
                _uniqueid = $"{extension.Token}:{_key}";
                _last_status = Transport.SourceControlStatus.Indeterminate;

                Update(state, false);
            }

            public void Update(JDictionary state, bool notify = true)
            {
                // An unknown status throws before any field is changed, so a bad update leaves the
                // previous state in place.
                switch(state.GetString("status")) {
                    case "selected": _status = Transport.SourceControlStatus.Selected; break;
                    case "deselected": _status = Transport.SourceControlStatus.Deselected; break;
                    case "standby": _status = Transport.SourceControlStatus.Standby; break;
                    case "indeterminate": _status = Transport.SourceControlStatus.Indeterminate; break;
                    default: throw new Exception("invalid source type");
                }

                // A missing supports_standby flag counts as false.
                _supportsstandby = state.GetOptBool("supports_standby").GetValueOrDefault();

                _displayname = state.GetString("display_name");
                // The notify flag only gates Changed; the LostSource check below still runs, and
                // Changed is raised before it.
                if(notify) { ChangedEvent.Invoke(h => h(this) ); }

                if(_last_status == Transport.SourceControlStatus.Selected && _status != Transport.SourceControlStatus.Selected) {
                    // We notify LostSource if we move from selected to all other states other than selected.

                    if(_status == Transport.SourceControlStatus.Standby) {
                        // Example: going from Selected to Standby gives the reason "standby", from
                        // Selected to Deselected or Indeterminate gives "source_deselected", and
                        // from Selected to Selected gives no event.
                        LostSourceEvent.Invoke(h => h(this, "standby"));
                    }
                    else {
                        LostSourceEvent.Invoke(h => h(this, "source_deselected"));
                    }
                }

                // Recorded after the events so the next Update compares against this one.
                _last_status = _status;
            }

            public string ExtensionDisplayName { get { return _extension_displayname; } }
            public string ExtensionPublisher { get { return _extension_publisher; } }

            public string DisplayName { get { return _displayname; } }

            public string UniqueId { get { return _uniqueid; } }

            internal string Key { get { return _key; } }

            public bool SupportsStandby { get { return _supportsstandby; } }

            public Transport.SourceControlStatus Status { get { return _status; } }

            public void Standby()
            {   
                // Sent with no reply callback, so no outcome is reported to the caller.
                _extension.Client.SendRequest(_service, "standby", new JDictionary() {
                    { "control_key", _key },
                }, null);
            }

            public event  Action<Transport.ISourceControl, string> LostSource
            {
                add { LostSourceEvent.Add(value); }
                remove { LostSourceEvent.Remove(value); }
            }

            public void ConvenienceSwitch(ResultCallback cb_result)
            {
                // Captured so each reply is posted back to the calling thread before cb_result
                // runs; every reply, final or not, invokes cb_result.
                var cx = CallingThread.Current;
                
                _extension.Client.SendRequest(_service, "convenience_switch", new JDictionary() {
                    { "control_key", _key },
                }, (string status, JDictionary response, bool isfinal) => {
                    cx.Post(() => { cb_result(new Status(status)); });
                });
            }

            public event Action<Transport.ISourceControl> Changed {
                add { ChangedEvent.Add(value); }
                remove { ChangedEvent.Remove(value); }
            }
        }

        public SourceServiceConsumer(State state, Extension extension, string service)
        {
            _state = state;
            _extension = extension;
            _service = service;

            // A fresh subscription key is generated for each consumer, and every reply to this
            // subscription goes to ProcessSubscribeControlsResponse.
            _extension.Client.SendRequest(_service, "subscribe_controls", new JDictionary() {
                { "subscription_key", ApiUtils.GenerateSubscriptionKey() },
            }, ProcessSubscribeControlsResponse);

            // Both paths call Dispose; after the first call the list is empty, so a second call
            // unregisters nothing.
            _extension.Client.Disconnected += () => { Dispose(); };
            _extension.Unregistered += () => { Dispose(); };
        }

        /// <summary>
        /// Should also be called when an extension is unregistered.
        /// </summary>
        public void Dispose()
        {
            foreach(var c in _controls) {
                _state.Transport.ExternalControls.UnregisterExternalSourceControl(c);
            }

            _controls.Clear();
        }

        State _state;
        Extension _extension;
        string _service;
        /// <summary>
        /// Controls currently registered with the transport; keys stay unique because AddOrUpdate
        /// updates an existing entry instead of adding a second one.
        /// </summary>
        List<SourceControl> _controls = new List<SourceControl>();

        private void ProcessSubscribeControlsResponse(string name, JDictionary json, bool isfinal)
        {
            try
            {
                // Reply names other than Subscribed and Changed are ignored.
                switch(name)
                {
                    // list of all sources, initial response
                    case "Subscribed":
                        foreach(JDictionary control in json.GetList("controls")) {
                            AddOrUpdate(control);
                        }
                        break;

                    case "Changed":
                    {    
                        // Within one Changed reply, additions run before removals and removals
                        // before changes; a changed entry whose key is unknown is added as new.
                        if(json.ContainsKey("controls_added")) {
                            foreach(JDictionary control in json.GetList("controls_added")) {
                                AddOrUpdate(control);
                            }
                        }

                        if(json.ContainsKey("controls_removed")) {
                            foreach(string key in json.GetStringList("controls_removed")) {
                                Remove(key);
                            }
                        }
                        
                        if(json.ContainsKey("controls_changed")) {
                            foreach(JDictionary control in json.GetList("controls_changed")) {
                                AddOrUpdate(control);
                            }
                        }
                        break;
                    }
                }
            }
            catch(JSONException jse)
            {
                // A malformed reply is logged and the rest of it is skipped; controls handled
                // before the error keep their new state.
                Log.WriteWarning("Invalid JSON from extension: " + jse.Message);
            }
        }

        private void AddOrUpdate(JDictionary control)
        {
            var key = control.GetString("control_key");
            foreach(var c in _controls) {
                // Linear search by key; a match is updated in place, which can raise its Changed
                // and LostSource events.
                if(c.Key == key) { c.Update(control); return; }
            }

            var cc = new SourceControl(_extension, _service, key, control);
            _controls.Add(cc);

            // Only new controls are registered; later updates reuse the existing registration.
            _state.Transport.ExternalControls.RegisterExternalSourceControl(cc);
        }

        private void Remove(string key)
        {
            foreach(var c in _controls) {
                if(c.Key == key) {
                    _state.Transport.ExternalControls.UnregisterExternalSourceControl(c);
                    // Removing during enumeration works only because the loop returns at once; an
                    // unknown key does nothing.
                    _controls.Remove(c);
                    return;
                }
            }
        }
    }
}
