/*
 * Keeps a queue of alerts coming from the local broker and the current remote broker, and exposes
 * it as a data source with script-facing wrappers. Incoming alerts are dropped when they belong to
 * another zone or repeat an entry's sender, text and type. An alert whose id is already queued
 * replaces that entry, and any other alert is appended. Only the head is timed: four seconds after
 * a timer starts for it, it is removed and the next alert's timer begins. Init must run for any
 * alerts to arrive.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
    [Extension(typeof(Alerts))]
    [ExposeProperty("count", "Count")]
    [ExposeMethod("dismiss_alert", "DismissAlert")]
    [ExposeMethod("generate", "Generate")]
    public static class brooexposure_Alerts
    {

        public delegate void AlertHandler(Alert a);

        /// <summary>
        /// Each call adds a new wrapping lambda that is not kept, so these callbacks cannot be
        /// detached later.
        /// </summary>
        public static void method_set_new_alert_handler(Alerts o, AlertHandler cb)
        {
            o.AlertAdded += (_,a) => cb(a);
        }
        
        public static void method_set_dismissed_alert_handler(Alerts o, AlertHandler cb)
        {
            o.AlertDismissed += (_,a) => cb(a);
        }
    }

    public class Alerts : IDataSource
    {
	    public delegate void AlertChangedHandler(Alerts o, Alert a);
	    public event AlertChangedHandler AlertAdded;
	    public event AlertChangedHandler AlertDismissed;
	    public event DataSourceChangedDelegate Changed;

        readonly RootBase _root;
        /// <summary>
        /// Index 0 is the alert currently shown and timed; the others wait behind it in arrival
        /// order.
        /// </summary>
        readonly List<Alert> _list = new List<Alert>();

        public Alerts(RootBase root)
        {
            _root = root;
        }

        public void Init()
        {
            // The local broker is always subscribed, and the current broker only when it is a
            // different object, so no alert is handled twice.
            _root.LocalBroker.AlertIssued += ev_add;
            if (_root.Broker != null && _root.Broker != _root.LocalBroker)
            {
                _root.Broker.AlertIssued += ev_add;
            }
            _root.BrokerChanged += ev_broker_changed;
        }
        
        /// <summary>
        /// The local broker is never detached here, matching Init, which keeps it subscribed for
        /// good.
        /// </summary>
        private void ev_broker_changed(Broker oldbroker, Broker newbroker)
        {
            if (oldbroker != null && oldbroker != _root.LocalBroker)
            {
                oldbroker.AlertIssued -= ev_add;
            }
            if (newbroker != null && newbroker != _root.LocalBroker)
            {
                newbroker.AlertIssued += ev_add;
            }
        }

        private void ev_add(Broker broker, Zalsabex.Broker.Api.Alert alert)
        {
            Eldelin.Debug.WriteInfo("Alert: " + alert.Sender + ": " + alert.TextKey);

            // Only show zone specific alerts in the current zone.
            if (alert.ZoneId != null && alert.ZoneId != _root.Zones.CurrentZone?.ZoneId)
            {
                return;
            }

            // At each index the duplicate test runs before the id test, so an update that repeats
            // an entry's sender, text and type is dropped even when its id matches.
            for (int i = 0; i < _list.Count; i++)
            {
                // Only show the same message once.
                if (_list[i].Sender == alert.Sender &&
                    _list[i].Text == alert.TextKey &&
                    _list[i].Type == alert.Type)
                {
                    return;
                }

                if (_list[i].AlertId == alert.AlertId)
                {
                    // The new wrapper has a new identity and TimeAdded, so a pending timeout for
                    // the old head sees a different head and does nothing; checktimer then starts
                    // a fresh four seconds.
                    _list[i] = new Alert(alert);
                    if (Changed != null) Changed(this);
                    if (i == 0)
                    {
                        checktimer();
                    }
                    return;
                }
            }

            var wrapped = new Alert(alert);
            _list.Add(wrapped);
            

            // AlertAdded fires only when the new alert lands in an empty queue; alerts queued
            // behind the head raise only Changed.
            if (_list.Count == 1)
            {
                if (AlertAdded != null) AlertAdded(this, wrapped);
                checktimer();
            }

            if (Changed != null) Changed(this);
        }

        private void checktimer()
        {
            if (_list.Count == 0)
            {
                return;
            }

            var a = _list[0];

            // The closure captures the head as it is now, which lets ev_timeout tell whether it
            // has since been replaced or removed.
            CallingThread.Current.AddOneShotTimer(4000, () => ev_timeout(a));
        }

        /// <summary>
        /// Stale timers exit early: an empty queue or a different head means this alert is already
        /// gone.
        /// </summary>
        private void ev_timeout(Alert a)
        {
            if (_list.Count == 0)
            {
                return;
            }

            if (_list[0] != a)
            {
                return;
            }

            _list.RemoveAt(0);

            if (Changed != null) Changed(this);
            if (AlertDismissed != null) AlertDismissed(this, a);

            checktimer();
        }

        /// <summary>
        /// Removing the head restarts the timer for the next alert, and the old timer later finds a
        /// new head and exits. AlertDismissed is not raised here, and Changed fires even when the
        /// alert was not in the queue.
        /// </summary>
        public void DismissAlert(Alert a)
        {
            if (_list.Count == 0)
            {
                return;
            }

            if (_list[0] == a)
            {
                _list.Remove(a);
                checktimer();
            }
            else
            {
                _list.Remove(a);
            }

            if (Changed != null) Changed(this);
        }

        /// <summary>
        /// Generate an error message and display it to the user.
        /// </summary>
        /// <returns>The id of the alert.</returns>
        /// <param name="sender">Who is sending this message.</param>
        /// <param name="text">The error text.</param>
        public Guid Generate(Guid? id, string sender, string text, bool wait_until_idle=true)
        {
            // A new Guid is made when none is given; a caller can pass an earlier id so a matching
            // alert replaces its queued entry by AlertId.
            if (!id.HasValue)
            {
                id = Guid.NewGuid();
            }

            _root.LocalBroker.Alert(new Zalsabex.Broker.Api.Alert(new Sooid(11, id.Value), AlertType.Error, sender, text, null, null, wait_until_idle));
            return id.Value;
        }
        
        object IDataSource.this[int idx] { get { return _list[idx]; } }

        public Alert this[int idx] { get { return _list[idx]; } }
	    public int Count { get { return _list.Count; } }
    }

    /// <summary>
    /// Wraps a broker alert for display, stamping the local time it was wrapped.
    /// </summary>
    public class Alert
    {
        Zalsabex.Broker.Api.Alert _a;
        DateTime _timeadded;

        public Alert(Zalsabex.Broker.Api.Alert a)
        {
            _a = a;
            _timeadded = DateTime.Now;
        }
        
        public Sooid AlertId { get { return _a.AlertId; } }
        
        public DateTime TimeAdded { get { return _timeadded; } }
        public string Sender { get { return _a.Sender; } }

        public string Text { get { return _a.TextKey; } }

        public AlertType Type { get { return _a.Type; } }

        /// <summary>
        /// Returns null when the key is not among the text parameters.
        /// </summary>
        public string subscript_get(string key)
        {
            if (_a.TextParameters.ContainsKey(key))
            {
                return _a.TextParameters[key];
            }

            return null;
        }
    }

    [Extension(typeof(Alert))]
    [ExposeProperty("text", "Text")]
    [ExposeProperty("sender", "Sender")]
    public static class brooexposure_Alert
    {
        /// <summary>
        /// Gives the enum name in lower case, so AlertType.Error becomes "error".
        /// </summary>
        public static string property_get_type(Alert o)
        {
            return o.Type.ToString().ToLower();
        }
    }
}
