/*
 * Enum of formats with implicit values from Flac as zero; inserting a member renumbers later ones,
 * and EnumHelper maps unknown names to Flac.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public enum FileFormat
  {
    Flac,
    Alac,
    Wav,
    Aiff,
    Mp3,
    Mp4,
    Aac,
    Ogg,
    Opus,
    Vorbis,
    Wma,
    Ape,
    WavPack,
    Tta,
    Dsf,
    Dff,
    AdaptiveMp4,
    Hls,
    AlacWebRadio,
    Source,
    Tidal,
    Qobuz,
    KKBox,
    Amazon,
    Deezer,
    Granite
  }
}
