/*
 * Lists playlist kinds; Invalid comes first, so it is the default value of an unset PlaylistType.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public enum PlaylistType
  {
    Invalid,
    ITunes,
    Eldelin,
    EldelinReadOnly,
    IPod,
    Tidal,
    File,
    Qobuz,
    ZalsabexEditorial,
    KKBox,
    Smart
  }
}
