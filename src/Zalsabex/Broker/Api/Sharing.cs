/*
 * Builds share links for albums, tracks or performers within a profile, translates an incoming
 * link path and query back into a response, and creates image shares. SupportsLinkSharing flags
 * link support, and every call answers through a callback.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface Sharing
  {
    bool SupportsLinkSharing { get; }
    void GetShareLink(Sooid profileid, AlbumBase album, Base.ResultCallback<string> cb_result);
    void GetShareLink(Sooid profileid, TrackBase track, Base.ResultCallback<string> cb_result);
    void GetShareLink(Sooid profileid, PerformerBase performer, Base.ResultCallback<string> cb_result);
    void TranslateShareLink(Sooid profileid, string path, string query, Base.ResultCallback<TranslateShareLinkResponse> cb_result);
    void NewImageShare(ImageShareParameters p, Base.ResultCallback<ImageShare> cb_result);
  }
}
