/*
 * Two-valued enumeration with the members In and Out.
 */
namespace Zalsabex.Audio.UPnP
{
  public enum Direction
  {
    In, Out
  }
}
