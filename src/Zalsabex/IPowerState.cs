using Base;
using Eldelin;
using System;
using System.Collections.Generic;
namespace Zalsabex
{
public class PowerState
{
    /// <summary>
    /// Built by the static field ps. Its constructor calls CalriRioAccess.PowerState, so that must
    /// be resolvable before this type is first used.
    /// </summary>
    public static PowerState Instance => ps;

    /// <summary>
    /// Reports whether the core is currently running from power supply (either wall socket or battery)
    /// </summary>
    public bool IsPluggedIn { get; private set; }
    public event Callback<bool> IsPluggedInChanged;

    /// <summary>
    /// Updates OS's preference to prevent OS from idle sleeping, to force it to stay awake for something important like screensaver or pandora playback
    /// Reference counted
    /// </summary>
    /// <param name="prevent">whether we want idle sleep to be prevented or not</param>
    public void PreventIdleSleep(bool prevent, string reason = null)
    {
        var owner = reason ?? "(unspecified)";

        lock (_holdlock)
        {
            bool before = _holds.Count > 0;

            if (prevent)
            {
                int count;
                _holds.TryGetValue(owner, out count);
                _holds[owner] = count + 1;
            }
            else
            {
                int count;
                if (_holds.TryGetValue(owner, out count))
                {
                    if (count <= 1)
                        _holds.Remove(owner);
                    else
                        _holds[owner] = count - 1;
                }
            }

            bool current = _holds.Count > 0;

            if (before == current)
                return;

            CalriRioAccess.PowerState.PreventIdleSleep(current, reason);
        }
    }

    private PowerState()
    {
        CalriRioAccess.PowerState.Watch(new Report(this));
    }

    private void _OnChanged(bool newvalue)
    {
        if (IsPluggedIn != newvalue)
        {
            IsPluggedIn = newvalue;
            if (IsPluggedInChanged != null)
                IsPluggedInChanged(IsPluggedIn);
        }
    }

    private sealed class Report : IPowerStateReport
    {
        private readonly PowerState _owner;

        public Report(PowerState owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Lets the platform set the value without raising IsPluggedInChanged.
        /// </summary>
        public bool IsPluggedIn
        {
            set { _owner.IsPluggedIn = value; }
        }

        public void OnChanged(bool pluggedIn)
        {
            _owner._OnChanged(pluggedIn);
        }
    }

    private static PowerState ps = new PowerState();

    private readonly object _holdlock = new object();
    private readonly Dictionary<string, int> _holds = new Dictionary<string, int>();
}

//Utility class for handling OS idle sleep in the presence of ongoing music
//Everything that wants to generate or is generating music can call NotifyMusicStarted/NotifyMusicEnded
//Calls to these are reference counted! Match calls correctly.
//OS sleep will be allowed 5 minutes after the last call to NotifyMusicEnded
public class MusicPowerState
{
    public MusicPowerState()
    {
    }

    public void NotifyMusicStarted()
    {
        lock (_lock)
        {
            // The hold may still be in place from a recent stop during the grace period, so it is
            // taken only when not already held. Any pending release is cancelled below.
            if (_refcnt++ == 0 && !_sleepPrevented)
            {
                Debug.WriteTrace("[musicpowerstate] music is playing, preventing idle sleep");
                PowerState.Instance.PreventIdleSleep(true, Message);
                _sleepPrevented = true;
            }

            if (_sleepReleaseTimer != null)
            {
                CallingThread.Current.CancelOneShotTimer(_sleepReleaseTimer);
                _sleepReleaseTimer = null;
            }
        }
    }

    public void NotifyMusicEnded()
    {
        int seq;

        lock (_lock)
        {
            if (--_refcnt == 0)
            {
                // Each scheduled release gets a new sequence number. The callback acts only if no
                // later release was scheduled and nothing is playing, so a timer that fires after
                // being replaced or after music restarts does nothing.
                seq = ++_seq;

                var ct = CallingThread.Current;
                if (_sleepReleaseTimer != null)
                    ct.CancelOneShotTimer(_sleepReleaseTimer);
                _sleepReleaseTimer = ct.AddOneShotTimer(TimeSpan.FromMinutes(5),
                    () =>
                    {
                        lock (_lock)
                        {
                            if (seq == _seq && _refcnt == 0 && _sleepPrevented)
                            {
                                Debug.WriteTrace("[musicpowerstate] music has not been playing for 5 minutes, allowing idle sleep");
                                PowerState.Instance.PreventIdleSleep(false, Message);
                                _sleepPrevented = false;
                            }
                            _sleepReleaseTimer = null;
                        }
                    }
                );
            }
        }
    }

    private readonly object _lock = new object();
    private int _refcnt;
    private int _seq;
    private System.Threading.Timer _sleepReleaseTimer;
    private bool _sleepPrevented;

    public string Message = "Music is playing";

    public static readonly MusicPowerState Instance = new MusicPowerState();
}
}
