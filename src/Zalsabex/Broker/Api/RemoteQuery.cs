/*
 * Holds numeric property, event and method ids for remote queries. Event and method ids both use
 * the values 10001 and 10002, so an id alone does not say whether it names an event or a method.
 */
namespace Zalsabex.Broker.Api
{
  public static class RemoteQuery
  {
    public const int PROPID_COUNT = 1;
    public const int EVENTID_ELEMENTADDED = 10001;
    public const int EVENTID_ELEMENTREMOVED = 10002;
    public const int METHODID_NUMERICINDEXOF = 10001;
    public const int METHODID_ALPHAINDEXOF = 10002;
    public const int METHODID_DISPOSE = 10003;
    public const int METHODID_ALPHANAVINDEXOF = 10005;
    public const int METHODID_ALPHANAVNEXTCHARS = 10006;
  }
}
