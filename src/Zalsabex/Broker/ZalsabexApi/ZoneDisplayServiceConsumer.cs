/*
 * Subscribes to an extension's zone display service and mirrors every display it reports as a
 * ZoneDisplay registered with the transport. The constructor sends subscribe_displays. The
 * Subscribed reply adds the listed displays, and Changed replies add, remove or update them by
 * display key. A new display that cross-links to an existing transport zone display is registered
 * as that backend's service display; otherwise it is registered standalone. Activate, Deactivate
 * and UpdateSettings forward to the extension and post each reply back to the caller's thread,
 * while disconnect or unregistration unregisters and drops all displays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

#pragma warning disable 163, 78
namespace Zalsabex.Broker.ZalsabexApi
{
    public class ZoneDisplayServiceConsumer
    {
        /// <summary>
        /// Proxy for one extension-side display; it reports no product or endpoint and does not
        /// support enable/disable by itself.
        /// </summary>
        public class ZoneDisplay : Zalsabex.Broker.Transport.IServiceZoneDisplay
        {
            Extension _extension;
            string _service;
            string _key;
            string _uniqueid;
            string _extension_displayname;
            string _extension_publisher;
            string _auto_name;
            /// <summary>
            /// Null when the extension reports no active zone.
            /// </summary>
            Sooid? _active_zone_id;

            public ZoneDisplay(Extension extension, string service, string key, JDictionary state)
            {
                _extension = extension;
                _service = service;
                _key = key;
                _extension_displayname = extension.DisplayName;
                _extension_publisher = extension.Publisher;
                // Token and key joined with a colon; AddOrUpdate compares this id for cross-link
                // matching.
                _uniqueid = $"{extension.Token}:{_key}";

                // Sets the initial fields without raising Changed, since no handler can be
                // attached yet.
                Update(state, false);
            }

            public void Update(JDictionary state, bool notify = true)
            {
                // Both fields are optional and are overwritten on each update, so a change that
                // omits one clears it.
                _auto_name = state.GetOptString("auto_name");
                var azid = state.GetOptString("active_zone_id");
                // For example, a missing active_zone_id gives null, and a present value is decoded
                // into a Sooid.
                _active_zone_id = (null == azid) ? null : Sooid.Decode(azid);

                if(notify) { ChangedEvent.Invoke(h => h(this) ); }
            }

            public string Type { get { return "roonapi"; } }

            public string AutoName { get { return _auto_name; } }

            public Sooid? ActiveZoneId { get { return _active_zone_id; } }

            public bool SupportsEnableDisable {  get { return false; } }

            public string ExtensionDisplayName {  get { return _extension_displayname; } }
            public string ExtensionPublisher { get { return _extension_publisher; } }

            public string UniqueId { get { return _uniqueid; } }

            public Zalsabex.Broker.Api.Product Product { get { return null; } }

            public Sooid? AssociatedEndpointId { get { return null; } }

            internal string Key { get { return _key; } }

            public override string ToString()
            {
                return $"[{_extension_displayname} ({_extension_publisher}): {_uniqueid}]";
            }

            public void Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result)
            {
                var cx = CallingThread.Current;
                // The zone id is encoded to its string form for the request; every reply, final or
                // not, is posted to the captured calling thread and passed to cb_result as a
                // Status.
                _extension.Client.SendRequest(_service, "activate", new JDictionary() {
                    { "display_key", _key },
                    { "settings", settings },
                    { "zone_id", zone_id.Encode() },
                }, (status, response, _final) => {
                    cx.Post(() => { cb_result(new Status(status)); });
                });
            }

            public void Deactivate(ResultCallback cb_result)
            {
                var cx = CallingThread.Current;
                // Only the display key is sent, and replies are handled the same way as in
                // Activate.
                _extension.Client.SendRequest(_service, "deactivate", new JDictionary() {
                    { "display_key", _key },
                }, (status, response, _final) => {
                    cx.Post(() => { cb_result(new Status(status)); });
                });
            }

            public void UpdateSettings(JDictionary settings, ResultCallback cb_result)
            {
                var cx = CallingThread.Current;
                // The settings object is forwarded as given, with no check here.
                _extension.Client.SendRequest(_service, "update_settings", new JDictionary() {
                    { "display_key", _key },
                    { "settings", settings },
                }, (status, response, _final) => {
                    cx.Post(() => { cb_result(new Status(status)); });
                });
            }

            CallingThreadEvent<Action<Transport.IZoneDisplay>> ChangedEvent = new();
            /// <summary>
            /// Implemented explicitly, so handlers can only be attached through the interface type.
            /// </summary>
            event Action<Transport.IZoneDisplay> Transport.IZoneDisplay.Changed {
                add { ChangedEvent.Add(value); }
                remove { ChangedEvent.Remove(value); }
            }
        }

        public ZoneDisplayServiceConsumer(State state, Extension extension, string service)
        {
            _state = state;
            _extension = extension;
            _service = service;

            // A fresh subscription key is generated for each consumer, and every reply to this
            // subscription goes to ProcessSubscribeDisplaysResponse.
            _extension.Client.SendRequest(_service, "subscribe_displays", new JDictionary() {
                { "subscription_key", ApiUtils.GenerateSubscriptionKey() },
            }, ProcessSubscribeDisplaysResponse);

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
                _state.Transport.UnregisterZoneDisplay(c);
            }

            _controls.Clear();
        }

        State _state;
        Extension _extension;
        string _service;
        /// <summary>
        /// Displays currently registered with the transport; AddOrUpdate keeps their display keys
        /// unique.
        /// </summary>
        List<ZoneDisplay> _controls = new List<ZoneDisplay>();

        private void ProcessSubscribeDisplaysResponse(string name, JDictionary json, bool isfinal)
        {
            // Other reply names are ignored; a Changed reply applies additions, then removals,
            // then changes.
            switch(name)
            {
                // list of all displays, initial response
                case "Subscribed":
                    foreach(JDictionary control in json.GetList("displays")) {
                        AddOrUpdate(control);
                    }
                    break;

                case "Changed":
                {    
                    if(json.ContainsKey("displays_added")) {
                        foreach(JDictionary control in json.GetList("displays_added")) {
                            AddOrUpdate(control);
                        }
                    }

                    if(json.ContainsKey("displays_removed")) {
                        foreach(string key in json.GetStringList("displays_removed")) {
                            Remove(key);
                        }
                    }
                    
                    if(json.ContainsKey("displays_changed")) {
                        foreach(JDictionary control in json.GetList("displays_changed")) {
                            // A changed entry with an unknown key is added as a new display.
                            AddOrUpdate(control);
                        }
                    }
                    break;
                }
            }
        }

        private void AddOrUpdate(JDictionary control)
        {
            var key = control.GetString("display_key");
            foreach(var c in _controls) {
                // Existing displays are only updated, so their registration and cross-link choice
                // stay as first made.
                if(c.Key == key) { c.Update(control); return; }
            }

            var cc = new ZoneDisplay(_extension, _service, key, control);
            _controls.Add(cc);

            // If an output matches this display, use it as the service endpoint so that WIP transport can handle
            // the enable/disable.
            foreach(var e in _state.Transport.ZoneDisplays.Cast<Transport.ZoneDisplay>()) {
                // Only the first matching backend is used, and the return skips standalone
                // registration.
                if(Transport.ZoneDisplayManager.IsCrossLinkMatch(cc.UniqueId, e.Backend.UniqueId)) {
                    _state.Transport.RegisterZoneDisplayServiceDisplay(cc, e.Backend.UniqueId);
                    return;
                }
            }

            _state.Transport.RegisterZoneDisplay(cc);
        }

        private void Remove(string key)
        {
            foreach(var c in _controls) {
                if(c.Key == key) {
                    // The same unregister call is used whichever way the display was registered.
                    _state.Transport.UnregisterZoneDisplay(c);
                    _controls.Remove(c);
                    // The immediate return stops the loop from continuing over the changed list;
                    // an unknown key does nothing.
                    return;
                }
            }
        }
    }
}
