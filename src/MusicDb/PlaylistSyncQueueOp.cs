/*
 * Edit kinds for a queued playlist change, serialized by member name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public enum PlaylistSyncQueueOp
  {
    Insert,
    Remove,
    Move,
    Update
  }
}
