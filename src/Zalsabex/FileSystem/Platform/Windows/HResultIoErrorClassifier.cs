using System.IO;

namespace Zalsabex.FileSystem.Platform.Windows
{
	/// <summary>
	/// Classifies by the exception's HResult: the Windows disk-full codes, or ENOSPC and EDQUOT,
	/// which .NET hands on as the HResult where it runs on Unix.
	/// </summary>
	public sealed class HResultIoErrorClassifier : IIoErrorClassifier
	{
		const int E_HANDLE_DISK_FULL = unchecked((int)0x80070027);
		const int E_DISK_FULL = unchecked((int)0x80070070);
		const int ENOSPC = 28;
		const int EDQUOT = 122;

		public IoErrorClass Classify(IOException e)
		{
			switch (e.HResult)
			{
				case E_HANDLE_DISK_FULL:
				case E_DISK_FULL:
				case ENOSPC:
				case EDQUOT:
					return IoErrorClass.DiskFull;
				default:
					return IoErrorClass.Other;
			}
		}
	}
}
