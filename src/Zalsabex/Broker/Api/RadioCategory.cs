/*
 * Read-only radio category record holding an id, name, image and description, with no change
 * event.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RadioCategory
  {
    Sooid  CategoryId     { get; }
    string Name           { get; }
    Image  Image          { get; }
    string Description    { get; }
  }
}
