namespace Eldelin.Metadata
{
	public class AsyncException : System.ApplicationException
	{
		public AsyncException()
		{
		}

		public AsyncException(string s) : base(s)
		{
		}

		public AsyncException(string s, System.Exception ex) : base(s, ex)
		{
		}

		// An exception may be wrapped in several AsyncExceptions.  Pull out the innermost one that isn't.
		public System.Exception WrappedException
		{
			get
			{
				// Null when nothing was wrapped; the loop also ends on a null inner exception
				// rather than failing.
				System.Exception ret = InnerException;

				while (ret is AsyncException)
					ret = ret.InnerException;

				return ret;
			}
		}
	}
}
