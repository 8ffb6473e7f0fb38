namespace Eldelin;

/// <summary>
/// Implementation of <see cref="Base.IProcessReaper"/> that starts the standalone reaper
/// executable with the parent and child process ids.
/// </summary>
public class StandaloneProcessReaper : Base.IProcessReaper
{
	public IDisposable ReapProcess(int parentpid, int childpid)
	{
		var p = new Base.ChildProcess();

		p.StartInfo.FileName = ProcessReaperInfo.Exe;
		// Standard input is redirected, but nothing is written to it here.
		p.StartInfo.RedirectStandardInput = true;
		// The reaper receives both ids as two arguments separated by a space, parent first.
		p.StartInfo.Arguments = parentpid + " " + childpid;

		p.Start();

		return p;
	}
}
