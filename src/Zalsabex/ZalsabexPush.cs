/*
 * Holds the process-wide push client. InitInstanceInternal builds a ZalsabexPushVer2 keyed as
 * type/id, stores it in both Instance and InstanceV2, and sets PushVersion to 2.
 */
using System;
using System.Collections.Generic;

namespace Zalsabex
{
    public class ZalsabexPush
    {
        protected string _pushconnurl;
        protected long _enabled;
        protected bool _inprogress;
        protected string _device_id;
        protected string _cache_myinfo;
        protected string _cache_neighbors;

        protected bool _nopush;

        public static ZalsabexPush Instance;
        protected readonly Random _r = new Random();
        protected int _retries = 1;
        protected int _pushtimeout = 100000;
        protected readonly object _lock = new object();

        public static int PushVersion = 0;

        static ZalsabexPushVer2 InstanceV2 = null;

        public static void InitInstanceInternal(string type, string id, string info)
        {
            ZalsabexPush.InstanceV2 = new ZalsabexPushVer2(type + "/" + id, info);
            Instance = ZalsabexPush.InstanceV2;
            PushVersion = 2;
        }

        protected CallingThreadEvent<Action<Base.JDictionary>> PushedEvent;
        /// <summary>
        /// Adding or removing a handler goes straight to PushedEvent.
        /// </summary>
        public event Action<Base.JDictionary> Pushed
        {
            add
            {
                PushedEvent.Add(value);
            }
            remove
            {
                PushedEvent.Remove(value);
            }
        }

        public virtual void Start(int delay_in_ms = 0)
        {
            // This is a reference comparison. Start forwards only while Instance is still the
            // object that InitInstanceInternal created, and otherwise does nothing.
            if ((object)Instance == (object)InstanceV2)
                InstanceV2.Start(delay_in_ms);
        }

    }
}
