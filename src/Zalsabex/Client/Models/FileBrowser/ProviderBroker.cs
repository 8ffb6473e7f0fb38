/*
 * Maps each drive the current broker reports to a wrapper that the subclass builds, and raises
 * Changed whenever that map is reset, first filled or reconciled. SetBroker starts an asynchronous
 * GetDrives request, and its success callback fills the map and subscribes to the broker's drive
 * list. Later list events create wrappers for new drives through Add and remove wrappers for
 * drives that have gone. AddDriveWrappers gives consumers a sorted copy of the current wrappers.
 */
using System;
using System.Collections.Generic;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models.FileBrowser
{
    /// <summary>
    /// Keeps one wrapper per broker drive, in sync with the broker's drive list. _seq makes
    /// callbacks from a replaced broker do nothing.
    /// </summary>
    public abstract class ProviderBroker<T> where T : Drive
    {
        protected RootBase _root;
        protected Broker.Api.Broker _broker;
        /// <summary>
        /// Keyed by the broker's own Drive objects, so reconciling matches wrappers by the equality
        /// those objects define.
        /// </summary>
        Dictionary<Broker.Api.Drive, T> _drives = new Dictionary<Broker.Api.Drive, T>();
        /// <summary>
        /// Each SetBroker call increments this, and every callback it starts captures the value it
        /// had then.
        /// </summary>
        long _seq;
        GetDrivesOptions _options;
        /// <summary>
        /// Null until the current broker's request succeeds; the list-change handler reads it
        /// later.
        /// </summary>
        Drives _brokerdrives;

        protected abstract T NewDriveWrapper(RootBase root, Broker.Api.Broker broker, Broker.Api.Drive d);

        public ProviderBroker(RootBase root, Broker.Api.Broker broker, GetDrivesOptions options)
        {
            _root = root;
            _options = options;
            SetBroker(broker);
        }

        public void SetBroker(Broker.Api.Broker broker)
        {
            _broker = broker;
            _brokerdrives = null;
            // The old wrappers are cleared and Changed fires before the new drives arrive, so
            // listeners see an empty set in between.
            _drives.Clear();
            OnChanged();
            // The value is taken after the clear. For example, the first call captures 1;
            // switching brokers raises _seq to 2, so the pending first response compares 2 against
            // 1 and returns.
            var seq = ++_seq;
            // A null broker leaves the set empty, and the Changed already raised is the only
            // notification.
            if (broker == null) return;
            _broker.FileBrowser.GetDrives(_options,
                                          res =>
                                          {
                                              // A failed result is ignored, so the set stays empty
                                              // until SetBroker is called again.
                                              if (res.IsSuccess)
                                              {
                                                  if (_seq != seq) return;
                                                  _brokerdrives = res.Value;
                                                  foreach (var bd in _brokerdrives.DriveList)
                                                      _drives[bd] = NewDriveWrapper(_root, _broker, bd);
                                                  // The handler is never detached, but after a broker
                                                  // switch its _seq check makes it return at once.
                                                  _brokerdrives.DriveList.Changed += _ =>
                                                                                     {
                                                                                         if (_seq != seq) return;
                                                                                         bool changed = false;
                                                                                         // Whatever is left in found after the walk has
                                                                                         // disappeared from the broker and is removed.
                                                                                         // Existing wrappers are kept, so their navigation
                                                                                         // state survives.
                                                                                         var found = new HashSet<Broker.Api.Drive>(_drives.Keys);
                                                                                         foreach (var bd in _brokerdrives.DriveList)
                                                                                         {
                                                                                             // Add reports true only when it had to create a
                                                                                             // wrapper, and an existing wrapper counts as no
                                                                                             // change.
                                                                                             if (Add(bd, out Drive _)) changed = true;
                                                                                             found.Remove(bd);
                                                                                         }
                                                                                         foreach (var bd in found)
                                                                                         {
                                                                                             _drives.Remove(bd);
                                                                                             changed = true;
                                                                                         }
                                                                                         // Raised at most once per list event, and only when
                                                                                         // a wrapper was added or removed.
                                                                                         if (changed) OnChanged();
                                                                                     };
                                                  // Raised only after the map is filled and the
                                                  // handler is attached, so listeners see the complete
                                                  // first set.
                                                  OnChanged();
                                              }
                                          });
        }

        /// <summary>
        /// Returns the existing wrapper for bd or builds and stores a new one; the bool is true
        /// only in the second case.
        /// </summary>
        protected bool Add(Broker.Api.Drive bd, out Drive drive)
        {
            if (!_drives.TryGetValue(bd, out var d))
            {
                drive = _drives[bd] = NewDriveWrapper(_root, _broker, bd);
                return true;
            }
            drive = d;
            return false;
        }

        /// <summary>
        /// Appends to ret without clearing it, and sorts a copy so the dictionary itself is not
        /// reordered.
        /// </summary>
        public void AddDriveWrappers(ListDataSource<T> ret)
        {
            var sorted = new ListDataSource<T>(_drives.Values);
            sorted.Sort((a, b) =>
            {
                // Ordered by drive type, then title, then subtitle; a null title or subtitle sorts
                // as empty.
                int i = (int)a.Type - (int)b.Type;
                if (i != 0)
                    return i;
                i = string.Compare((a.BrokerDrive.Title ?? ""), (b.BrokerDrive.Title ?? ""));
                if (i != 0)
                    return i;
                i = string.Compare((a.BrokerDrive.Subtitle ?? ""), (b.BrokerDrive.Subtitle ?? ""));
                if (i != 0)
                    return i;

                return i;
            });
            ret.AddRange(sorted);
        }

        public event Action Changed;
        protected void OnChanged()
        {
            // Copying the delegate first means that a handler removed between the null check and
            // the call cannot cause a null invocation.
            var c = Changed;
            if (c != null) c();
        }

        public Zalsabex.Broker.Api.Broker Broker { get { return _broker; } }
    }
}
