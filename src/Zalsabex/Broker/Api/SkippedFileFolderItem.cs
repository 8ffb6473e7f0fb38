/*
 * Folder item for a file that was skipped, with the reason given as text.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface SkippedFileFolderItem : Api.FolderItem
  {
    string Reason {get;}
  }
}
