/*
 * Contract whose implementers register their process commands on a given PushCommands object.
 */
namespace Zalsabex;

public interface IProcessPushCommands
{
    void RegisterProcessCommands(PushCommands commands);
}
