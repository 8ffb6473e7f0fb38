/*
 * A MessagePack record of one track's media details, serialized as a map keyed by field names, so
 * renaming a field changes its key on the wire. The nullable numeric fields may be null.
 */
namespace Zalsabex.ServiceProxies.MetadataService2;

using MessagePack;

[MessagePackObject(true)]
public class Media
{
  public int? lengthSeconds;
  public string title;
  public string albumTitle;
  public string albumArtist;
  public int? trackNumber;
  public int? mediaNumber;
  public string trackId;
  public string albumId;
  public int? sampleRate;
  public int? bitsPerSample;
  public int? channels;
  public int? mqaOriginalSampleRate;
  public string format;
  public StreamingRights streamingRights;
}
