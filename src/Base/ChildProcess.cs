using System;
using System.Diagnostics;
using System.IO;

namespace Base;

/// <summary>
/// Makes sure a child process does not outlive its parent: ReapProcess starts watching the pair,
/// and disposing what it returns stops the watch.
/// </summary>
public interface IProcessReaper
{
    IDisposable ReapProcess(int parentpid, int childpid);
}

/// <summary>
/// What to start: the Process settings that the programs use, plus EnableProcessReaper, which
/// hands the started child to ChildProcess.ProcessReaper.
/// </summary>
public class ChildProcessStartInfo
{
    public string FileName { get; set; } = "";
    public string Arguments { get; set; } = "";
    public bool UseShellExecute { get; set; }
    public bool CreateNoWindow { get; set; }
    public bool RedirectStandardInput { get; set; }
    public bool RedirectStandardOutput { get; set; }
    public bool RedirectStandardError { get; set; }
    public bool EnableProcessReaper { get; set; }

    internal ProcessStartInfo ToProcessStartInfo() => new ProcessStartInfo(FileName, Arguments) {
        UseShellExecute = UseShellExecute,
        CreateNoWindow = CreateNoWindow,
        RedirectStandardInput = RedirectStandardInput,
        RedirectStandardOutput = RedirectStandardOutput,
        RedirectStandardError = RedirectStandardError,
    };
}

/// <summary>
/// A process this program starts. With StartInfo.EnableProcessReaper set, the installed
/// ProcessReaper watches it from Start until Dispose.
/// </summary>
public class ChildProcess : IDisposable
{
    public static IProcessReaper ProcessReaper { get; set; }

    Process _p;
    IDisposable _reaping;

    public ChildProcessStartInfo StartInfo { get; } = new ChildProcessStartInfo();

    public void Start()
    {
        var p = new Process { StartInfo = StartInfo.ToProcessStartInfo() };
        p.Start();
        _p = p;
        if (StartInfo.EnableProcessReaper && ProcessReaper != null)
            _reaping = ProcessReaper.ReapProcess(Environment.ProcessId, p.Id);
    }

    Process _Started => _p ?? throw new InvalidOperationException("process not started");

    public int Id => _Started.Id;
    public bool HasExited => _Started.HasExited;
    public int ExitCode => _Started.ExitCode;
    public StreamWriter StandardInput => _Started.StandardInput;
    public StreamReader StandardOutput => _Started.StandardOutput;
    public StreamReader StandardError => _Started.StandardError;

    public void Kill() => _Started.Kill();
    public void WaitForExit() => _Started.WaitForExit();
    public bool WaitForExit(int milliseconds) => _Started.WaitForExit(milliseconds);

    public void Dispose()
    {
        _reaping?.Dispose();
        _reaping = null;
        _p?.Dispose();
    }
}
