/*
 * Holds one music session together with a random id and a last-used time; Touch refreshes that
 * time and End disposes the session.
 */
using System;
using Raat = Zalsabex.Audio;
using Base;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Mobile
{
    class MobileRadioSession
    {
        public string SessionId { get; } = Guid.NewGuid().ToString("n");
        public DateTime LastUsedUtc { get; private set; } = DateTime.UtcNow;
        public Music.ISwimSession SwimSession { get; private set; }

        public MobileRadioSession(Music.ISwimSession session) {
            SwimSession = session;
        }

        public void Touch() {
            LastUsedUtc = DateTime.UtcNow;
        }

        public void End() {
            SwimSession.Dispose();
        }
    }
}
