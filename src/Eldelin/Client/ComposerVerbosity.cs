/*
 * Verbosity levels from Minimal to All; Default has the same value as Moderate.
 */
namespace Eldelin.Client
{
    public enum ComposerVerbosity
    {
        Minimal = 0,
        Moderate = 1,
        More = 2,
        All = 3,
        Default = 1,
    }
}
