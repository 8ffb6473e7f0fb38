/*
 * Port selection choice: Automatic, the zero default, or Manual.
 */
namespace Zalsabex.Broker.Api
{
    public enum PortSelectMode { Automatic, Manual }
}
