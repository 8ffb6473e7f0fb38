/*
 * Holds a track's streaming rights as plain fields. They are copied from a TidalTrackCopyright
 * message, and its optional start and end dates are converted to UTC DateTime values.
 */
using System;
using Eldelin.Msg.Metadata;
using Zalsabex.Broker;
using Zalsabex.Broker.Music;

namespace Eldelin.Broker.Music {

    public class TidalTrackCopyrightData
    {
        public bool AllowStreaming;
        public DateTime? StreamingStartDate;
        public DateTime? StreamingEndDate;

        public TidalTrackCopyrightData()
        {
        }

        public TidalTrackCopyrightData(TidalTrackCopyright copyright)
        {
            AllowStreaming = copyright.AllowStreaming;

            // Dates absent from the message stay null.
            if (copyright.StreamingStartDate != null) {
                StreamingStartDate = copyright.StreamingStartDate.ToUtcDateTime();
            }

            if (copyright.StreamingEndDate != null) {
                StreamingEndDate = copyright.StreamingEndDate.ToUtcDateTime();
            }
        }

        /// <summary>
        /// Formats all three fields; a null date prints as empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("TidalCopyright[AllowStreaming={0}, StreamingStartDate={1}, StreamingEndDate={2}]", AllowStreaming, StreamingStartDate, StreamingEndDate);
        }
    }

}
