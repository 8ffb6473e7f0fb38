/*
 * Implements the batch gate's watchdog on a CallingThread. Arm has the TimerOwner set a one-shot
 * timer on that thread that runs fire after delay_ms. Cancel goes through the same owner, and
 * Dispose calls the owner's DisposeAndCancel.
 */
using System;



namespace Zalsabex.Broker.Music
{
    //
    // Adapter from the calling thread to the gate's watchdog interface.
    //

    public sealed class CallingThreadWatchdog : MetadataBatchGate.IWatchdog
    {
        readonly CallingThread _cx;
        readonly CallingThread.TimerOwner _owner = new CallingThread.TimerOwner();

        public CallingThreadWatchdog( CallingThread cx )
        {
            if ( cx == null )
            {
                throw new ArgumentNullException( nameof( cx ) );
            }

            _cx = cx;
        }

        public void Arm( int delay_ms, Action fire )
        {
            _owner.TrySetTimer( () => _cx.AddOneShotTimer( delay_ms, fire ) );
        }

        public void Cancel()
        {
            _owner.Cancel();
        }

        public void Dispose()
        {
            _owner.DisposeAndCancel();
        }
    }
}
