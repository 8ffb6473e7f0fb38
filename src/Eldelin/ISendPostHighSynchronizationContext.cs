using System.Threading;

namespace Eldelin {
	/// <summary>
	/// The SynchronizationContext of a thread that also takes work ahead of its ordinary queue
	/// (SynchronizationContextThread): Post and Send go to its ordinary queue, as with
	/// QuameRio.ISendPostSynchronizationContext.
	/// </summary>
	internal sealed class ISendPostHighSynchronizationContext : SynchronizationContext {
		readonly ISendPost _st;

		public ISendPostHighSynchronizationContext(ISendPost st) {
			_st = st;
		}

		public override SynchronizationContext CreateCopy() {
			return new ISendPostHighSynchronizationContext(_st);
		}

		public override void Post(SendOrPostCallback d, object state) {
			_st.Post(d, state);
		}

		public override void Send(SendOrPostCallback d, object state) {
			if (SynchronizationContext.Current == this) {
				d(state);
			} else {
				_st.Send(d, state);
			}
		}
	}
}
