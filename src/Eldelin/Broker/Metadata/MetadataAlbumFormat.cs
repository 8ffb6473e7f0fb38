/*
 * Adapts an album format record from the metadata service proxy to the broker's AlbumFormat
 * interface, and reads most values straight from the wrapped record. The format string is parsed
 * into the FileFormat enum. The display text comes from the ToFormatString extension, which reads
 * these same properties back.
 */
using Zalsabex.ServiceProxies.MetadataService2;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Metadata
{
    public class MetadataAlbumFormat : Eldelin.Broker.Api.AlbumFormat
    {
        private readonly Zalsabex.ServiceProxies.MetadataService2.AlbumFormat _format;

        public MetadataAlbumFormat(Zalsabex.ServiceProxies.MetadataService2.AlbumFormat format)
        {
            _format = format;
        }

        public bool IsMixed
        {
            get { return _format.isMixed; }
        }

        public bool IsStreaming
        {
            // Always reports streaming, whatever the wrapped record holds.
            get { return true; }
        }

        public int? MQASampleRate
        {
            get { return _format.mqaOriginalSampleRate; }
        }

        public FileFormat? Format
        {
            get
            {
                // Any exception thrown while parsing the service's format string gives null
                // instead of reaching the caller.
                try
                {
                    return Utils.Parse<FileFormat>(_format.format);
                }
                catch
                {
                    return null;
                }
            }
        }

        public int? SampleRate
        {
            get { return _format.sampleRate; }
        }

        public int? BitsPerSample
        {
            get { return _format.bitsPerSample; }
        }

        public int? Channels
        {
            get { return _format.channels; }
        }

        public string ChannelLayout
        {
            get { return null; }
        }

        public int? LossyBitRate
        {
            get { return null; }
        }

        public string FormatString
        {
            // Built from Format, SampleRate, BitsPerSample and MQASampleRate of this object.
            get { return this.ToFormatString(); }
        }
    }
}
