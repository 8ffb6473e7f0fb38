/*
 * Tracks the HQPlayer hosts the user has configured as HQPlayerDevice objects keyed by Guid, and
 * publishes them to API readers through a shared list. Init rebuilds devices from the module
 * config, AddDevice checks and persists a new host, and RemoveDevice undoes each of those
 * registrations. Every change goes through Dirty, which also flags the module. The published list
 * is rebuilt only in ev_threadexit, so AllDevices shows a change to _devices only after that hook
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zalsabex;
using Base;
using Eldelin;
using Zalsabex.Concurrency;
using Zalsabex.Audio.HQPlayer;

namespace Zalsabex.Broker.Transport
{
   using Client = Zalsabex.Audio.HQPlayer.Client;
   public class HQPlayer : IDisposable
   {
      internal readonly State                     _state;
      internal readonly Module                    _module;
      bool                                        _isdisposed;

      /// <summary>
      /// Set by Dirty and cleared in ev_threadexit; true means _devices has changed since
      /// _devices_list was last rebuilt.
      /// </summary>
      bool                                        _dirty;

      readonly Dictionary<Guid, HQPlayerDevice>   _devices                = new Dictionary<Guid, HQPlayerDevice>();
      /// <summary>
      /// Snapshot of _devices.Values returned by AllDevices; its whole contents are swapped in
      /// ev_threadexit instead of being edited per change.
      /// </summary>
      SharedList<Api.HQPlayerAudioDevice, TransportThread> _devices_list = new SharedList<Api.HQPlayerAudioDevice, TransportThread>();

      /********************/
      /* **** PUBLIC **** */
      /********************/

      public HQPlayer(State state, Module module)
      {
         _state = state;
         _module = module;
      }

      /********************/
      /* **** PRIVATE **** */
      /********************/

      void Dirty()
      {
         _dirty = true;
         // The module is flagged too, so a device change also marks module-level state as changed.
         _module.Dirty();
      }

      /************************/
      /* **** INTERNAL **** */
      /************************/

      internal void ev_threadexit()
      {
         if (_dirty)
         {
            _dirty = false;

            // The whole snapshot is replaced from the current dictionary values, each exposed
            // through the API interface.
            _devices_list.Replace(_devices.Values.Select(x => x as Api.HQPlayerAudioDevice));
         }
      }

      internal void RemoveDevice(HQPlayerDevice dev)
      {
         // Mark dirty first, then drop the map entry, unlink the endpoint, delete the persisted
         // entry keyed by the endpoint's GuidData, and remove the module endpoint. The device is
         // disposed last, after the analytics notice has used it.
         Dirty();
         _devices.Remove(dev.Guid);
         _module.UnlinkEndpoints(new[] { dev.EndpointId });

         _module.Config.RemoveHQPlayer(dev.EndpointId.GuidData);
         _module._RemoveHQPlayerEndpoint(dev);

         AnalyticsHelper.NotifyLost(dev);
         dev.Dispose();
      }

      public void Init()
      {
         Dirty();
         Debug.WriteInfo("[hqplayer] initializing integration");

         foreach (var item in _module.Config.ListHQPlayers())
         {
            Debug.WriteInfo("[hqplayer]     found device {0} {1}", item.Item1, item.Item2);

            // Entries from config are not checked for duplicates here; _AddDevice stores by Guid.
            _AddDevice(item.Item1, item.Item2);
         }
      }

      private void _AddDevice(Guid guid, string host)
      {
         var dev = new HQPlayerDevice(this, guid, host);
         // The indexer is used instead of Add, so a repeated Guid replaces the existing map entry
         // rather than throwing.
         _devices[guid] = dev;
         _module._AddHQPlayerEndpoint(dev);

         AnalyticsHelper.NotifyDiscovered(dev);
      }

      public Api.DataList<Api.HQPlayerAudioDevice> AllDevices
      {
         get { return _devices_list; }
      }

      /************************/
      /* **** IDisposable **** */
      /************************/

      public void Dispose()
      {
         Debug.WriteTrace("[hqplayer] disposing");

         // A second call returns here, although the trace line above is written on every call.
         if (_isdisposed)
            return;
         _isdisposed = true;

         foreach (var dev in _devices.Values)
            dev.Dispose();
      }

      /************************/
      /* **** Settings UI **** */
      /************************/

      public void AddDevice(string raw_host, ResultCallback cb_result)
      {
         string host;
         int port;
         // The raw string must split into a host and a port; if it doesn't, the callback gets
         // InvalidArgument and nothing is stored.
         if (!Client.TryParseHost(raw_host, out host, out port))
         {
            cb_result(Status.InvalidArgument);
            return;
         }

         foreach (var dev in _devices.Values)
         {
            // The first duplicate check compares raw strings case-insensitively, so an existing
            // "Box" rejects a new "box". The second check compares parsed host and port using
            // case-sensitive string equality.
            if (dev.Hostname.ToLowerInvariant() == raw_host.ToLowerInvariant())
            {
               cb_result(Status.Duplicate);
               return;
            }

            string dev_host;
            int dev_port;
            if (Client.TryParseHost(dev.Hostname, out dev_host, out dev_port) &&
                dev_host == host && dev_port == port)
            {
               cb_result(Status.Duplicate);
               return;
            }
         }

         Dirty();

         // The Guid is hashed from the parsed host and port rather than the raw text, so one
         // host:port always maps to the same Guid, while config keeps raw_host.
         var guid = StringHash.StringToGuid(host + ":" + port.ToString());

         _module.Config.AddHQPlayer(guid, raw_host);

         var hqplayer_device = new HQPlayerDevice(this, guid, raw_host);
         _devices[guid] = hqplayer_device;

         _module._AddHQPlayerEndpoint(hqplayer_device);

         AnalyticsHelper.NotifyDiscovered(hqplayer_device);

         // Every outcome of AddDevice is reported synchronously, before the method returns.
         cb_result(Status.Success);
      }
   }
}
