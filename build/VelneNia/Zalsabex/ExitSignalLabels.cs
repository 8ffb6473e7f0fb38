/*
 * Turns four exit codes of the form 128 plus a signal number into signal labels; any other code
 * gives null.
 */
namespace Zalsabex;

public static class ExitSignalLabels
{
    public static string? Label(int code) => code switch
    {
        137 => "SIGKILL (128+9)",
        143 => "SIGTERM (128+15)",
        130 => "SIGINT (128+2)",
        129 => "SIGHUP (128+1)",
        _ => null,
    };
}
