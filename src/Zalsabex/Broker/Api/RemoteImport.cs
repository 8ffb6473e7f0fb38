/*
 * Runs an import as a transaction. Begin yields a transaction id for a location, AddFile adds
 * serialized files under that id, and Commit or Cancel then ends it.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RemoteImport
  {
    void Begin (Guid location_id, Base.ResultCallback<Guid> cb_result);
    void AddFile (Guid transaction_id, byte[] serialized_storage_mediafile);
    void Commit (Guid transaction_id, Base.ResultCallback cb_result);
    void Cancel (Guid transaction_id);
  }
}
