/*
 * Wraps an ISourceControl for the broker API and caches its display name, standby support and
 * status, which the public getters read through Read. Actions are queued with Post; they update
 * the cache, tell the endpoint where relevant that it lost its source, and raise Changed.
 * ev_threadexit reconciles the cache with the live implementation. Each method that rewrites the
 * cached fields after construction calls WriteBarrier before the first write.
 */
using System;

using Zalsabex.Http;
using Zalsabex.Concurrency;

using Broker = Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Media;


namespace Zalsabex.Broker.Transport
{
	public class SourceControl : Zalsabex.Concurrency.SharedObject<SourceControl, TransportThread>, Zalsabex.Broker.Api.SourceControl
	{
		private readonly Endpoint                               _endpoint;
		private readonly ISourceControl                         _sourcecontrol;
		private readonly string                                 _control_key;
        
        /// <summary>
        /// The constructor does not set this field, so it starts at the enum's zero value until
        /// ev_threadexit or an action replaces it.
        /// </summary>
        private SourceControlStatus                             _status;
        private bool                                            _supports_standby;
        private string                                          _displayname;
        
        internal ISourceControl  SourceControlImp   { get { return this._sourcecontrol; } }

        public SourceControl(
            Endpoint                                endpoint,
            ISourceControl                          sourcecontrol,
            string                                  key
        ) {
            _endpoint           = endpoint;
            _sourcecontrol      = sourcecontrol;
            _control_key        = key;
            
            _displayname        = _sourcecontrol.DisplayName;
            _supports_standby   = _sourcecontrol.SupportsStandby;
        }

        public void ev_threadexit() {
            // A write and a Changed event happen only when at least one of the three values
            // differs, so repeated passes with unchanged values stay silent.
            if(_status!=_sourcecontrol.Status ||
               _displayname!=_sourcecontrol.DisplayName ||
               _supports_standby!=_sourcecontrol.SupportsStandby
            ) {
                WriteBarrier();
                _status             = _sourcecontrol.Status;
                _displayname        = _sourcecontrol.DisplayName;
                _supports_standby   = _sourcecontrol.SupportsStandby;
                this.OnChanged();
            }
        }

        public string ControlKey                    { get { return _control_key; } }
        public string DisplayName                   { get {  return Read((self) => self._displayname);       } }
        public bool SupportsStandby                 { get {  return Read((self) => self._supports_standby);  } }
        /// <summary>
        /// The enum name is lowercased, e.g. SourceControlStatus.Standby is reported as "standby".
        /// </summary>
        public string Status                        { get { return Read((self) => self._status.ToString().ToLowerInvariant()); } }

        public void Standby() {
            Post(() => {
                WriteBarrier();
                // The endpoint is told it lost its current source before the device itself is put
                // into standby.
                _endpoint.OnLostCurrentSource(true);
                _sourcecontrol.Standby();
                
                _status = SourceControlStatus.Standby; 
                this.OnChanged();
            });
        }

        public void ConvenienceSwitch(Base.ResultCallback cb_result) {
            Post((tctx) => {
                _sourcecontrol.ConvenienceSwitch((result) => {
                    if(result.IsSuccess) {
                        WriteBarrier();
                        _status = SourceControlStatus.Selected;
                        this.OnChanged();
                    }
                    // The result goes back through the context received from Post rather than
                    // being called directly. A failed switch leaves the cached status as it was.
                    tctx.Post(() => { cb_result(result); });
                });
            });
        }

        public void ToggleStandby() {
            Post((tctx) => {
                WriteBarrier();
                _endpoint.OnLostCurrentSource(true);
                // Leaving standby ignores the switch result, so the status becomes Indeterminate
                // rather than Selected until ev_threadexit reads the real value.
                if(_status==SourceControlStatus.Standby) {
                    _sourcecontrol.ConvenienceSwitch((_) => {});
                    _status = SourceControlStatus.Indeterminate;
                }
                else {
                    _sourcecontrol.Standby();
                    _status = SourceControlStatus.Standby;
                }
                this.OnChanged();
            });
        }

        protected override SourceControl Copy() {
            // MemberwiseClone is shallow, so the clone shares the endpoint, implementation and key
            // references.
            return (SourceControl)this.MemberwiseClone();
        }

        /// <summary>
        /// The field is static, so one Event object is the key for AddHandler, RemoveHandler and
        /// FireEvent in every instance.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.SourceControl>>    ChangedEvent        = new Event<Action<Zalsabex.Broker.Api.SourceControl>>();
        public event Action<Zalsabex.Broker.Api.SourceControl>             Changed             { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }
        
        internal void OnChanged() {
            FireEvent(ChangedEvent, (h) => h(this));
        }
    }
}
