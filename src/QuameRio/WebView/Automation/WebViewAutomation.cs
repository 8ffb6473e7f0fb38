using System;
using System.Collections.Generic;
using Base;

namespace QuameRio.WebView.Automation
{
    /// <summary>
    /// Entry points for the local test-automation facility: the per-surface attach and the
    /// process-wide on/off switch. Every instances call reaches a session through
    /// <see cref="For"/>.
    /// </summary>
    public static class WebViewAutomation
    {
        static readonly object _lock = new();
        static readonly Dictionary<object, WebViewAutomationSession> _sessions = new();
        /// <summary>
        /// Read without the lock by Enabled and Attach; the lock still orders every write against
        /// the session map.
        /// </summary>
        static volatile bool _enabled;

        /// <summary>
        /// Process-wide on/off. Turning it off disposes every live session; turning it on only
        /// allows attaches to succeed.
        /// </summary>
        public static bool Enabled
        {
            get => _enabled;
            set
            {
                lock (_lock)
                {
                    // Set before disposing, so an Attach that is already waiting on the lock sees
                    // false on its re-check and adds nothing to the cleared map.
                    _enabled = value;
                    if (value) return;

                    // One failing Dispose must not stop the others; the map is cleared afterwards
                    // regardless, so a failed session is never retried.
                    foreach (var session in _sessions.Values)
                    {
                        try
                        {
                            session.Dispose();
                        }
                        catch (Exception e)
                        {
                            Log.WriteWarning("[automation] session teardown failed: {0}", e.Message);
                        }
                    }
                    _sessions.Clear();
                }
            }
        }

        /// <summary>
        /// Attach a fresh (or already attached) session to a surface. Returns null when the surface
        /// is not one we can drive, or when automation is off — capability is expressed separately
        /// from activation, so a disabled engine attaches nothing rather than failing.
        /// </summary>
        public static WebViewAutomationSession Attach(IWebViewSurface surface)
        {
            // Unlocked early exit; the real decision is the re-check under the lock below.
            if (!Enabled) return null;
            if (surface is not IWebViewAutomationSurface host) return null;

            lock (_lock)
            {
                // Enabled may have been turned off between the first check and taking the lock;
                // without this re-check a session could survive the global teardown.
                if (!_enabled) return null;

                // A second attach for the same surface returns the existing session, so each
                // surface keeps exactly one.
                if (_sessions.TryGetValue(surface, out var existing)) return existing;
                try
                {
                    var session = new WebViewAutomationSession(host);
                    // Keyed by the surface object itself, not by the automation view of it.
                    _sessions[surface] = session;
                    return session;
                }
                catch (Exception e)
                {
                    // Without this log a surface silently fails to appear and there is nothing to
                    // read.
                    Log.WriteWarning("[automation] could not attach to surface: {0}", e.Message);
                    return null;
                }
            }
        }

        /// <summary>Tear down the session (if any) for a surface.</summary>
        public static void Detach(IWebViewSurface surface)
        {
            if (surface == null) return;

            lock (_lock)
            {
                if (!_sessions.TryGetValue(surface, out var session)) return;
                // Removed before Dispose, so a throwing Dispose still leaves the surface detached.
                _sessions.Remove(surface);
                try
                {
                    session.Dispose();
                }
                catch (Exception e)
                {
                    Log.WriteWarning("[automation] session teardown failed: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Find-or-create a session for a surface. Returns null when automation is off, so the
        /// caller reports unavailable rather than manufacturing a session.
        /// </summary>
        public static WebViewAutomationSession For(IWebViewSurface surface)
        {
            if (surface == null) return null;
            // The lookup and the attach take the lock separately; Attach's own TryGetValue catches
            // a session added in between.
            return Attached(surface) ?? Attach(surface);
        }

        /// <summary>The surface's session if one is already attached, else null.</summary>
        internal static WebViewAutomationSession Attached(IWebViewSurface surface)
        {
            if (surface == null) return null;

            lock (_lock)
            {
                return _sessions.TryGetValue(surface, out var session) ? session : null;
            }
        }

        /// <summary>The live session that owns the given automationId, or null.</summary>
        public static WebViewAutomationSession FindOwner(string automationId)
        {
            // Iterates a copy, so Knows runs outside the lock and sessions attached or detached
            // meanwhile do not disturb the loop.
            foreach (var session in All())
            {
                if (session.Knows(automationId)) return session;
            }
            return null;
        }

        /// <summary>True if any surface currently has an automation session.</summary>
        public static bool AnySurfaces()
        {
            lock (_lock)
            {
                return _sessions.Count > 0;
            }
        }

        /// <summary>All live sessions, for whole-process iteration.</summary>
        public static WebViewAutomationSession[] All()
        {
            lock (_lock)
            {
                // Copied under the lock so callers can iterate while other threads attach or
                // detach.
                var snapshot = new WebViewAutomationSession[_sessions.Count];
                _sessions.Values.CopyTo(snapshot, 0);
                return snapshot;
            }
        }
    }
}
