/*
 * Adapts an ISendPost to SynchronizationContext by forwarding Post and Send to it; copies share
 * the same ISendPost.
 */
using System.Threading;

namespace QuameRio
{
	internal sealed class ISendPostSynchronizationContext : SynchronizationContext
	{
		ISendPost _st;

		public ISendPostSynchronizationContext(ISendPost st)
		{
			_st = st;
		}

		public override System.Threading.SynchronizationContext CreateCopy()
		{
			return new ISendPostSynchronizationContext(_st);
		}

		public override void Post(SendOrPostCallback d, object state)
		{
			_st.Post(d, state);
		}

		public override void Send(SendOrPostCallback d, object state)
		{
			// When this context is already current, the callback runs inline instead of going
			// through the ISendPost.
			if (SynchronizationContext.Current == this) {
				d(state);
			} else {
				_st.Send(d, state);
			}
		}
	}
}
