/*
 * Declares severity levels, in rising order from Debug to Fatal.
 */
namespace Eldelin.Broker {

public enum Crumb
{
    Debug,
    Info,
    Warning,
    Error,
    Critical,
    Fatal
}

}
