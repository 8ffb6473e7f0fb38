using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Base;

public interface ILogWriter
{
    void WriteDebug(string s);
    void WriteTrace(string s);
    void WriteInfo(string s);
    void WriteWarning(string s);
    void WriteError(string s);
    void WriteCritical(string s);
    void Flush();
}

/// <summary>
/// Levels are ordered by number, so threshold checks can use '&gt;='. All is below every level and
/// Off is above every level.
/// </summary>
public enum LogLevel
{
    /// <summary>
    /// Gaps of ten leave room to add levels between these without renumbering.
    /// </summary>
    All = 0,
    Trace = 10,
    Debug = 20,
    Info = 30,
    Warning = 40,
    Error = 50,
    Critical = 60,
    Off = 100
}

/// <summary>
/// A writer whose output goes to the process's console; Log.IsLoggingToConsole asks for it.
/// </summary>
public interface IConsoleLogWriter : ILogWriter
{
}
