/*
 * Read-only section record; its sequence number and importance are nullable and may be absent.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface Section
  {
    long SectionId {get;}
    int? SequenceNumber {get;}
    string Title {get;}
    string FirstLine {get;}
    string Role {get;}
    int? Importance {get;}
  }
}
