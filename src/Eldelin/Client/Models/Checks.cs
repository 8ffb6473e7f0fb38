using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;

namespace Eldelin.Client.Models
{
    public class Checks
    {
        public Checks(RootBase root)
        {
        }

        /// <summary>
        /// True only when at least one item comes from the library; null or an empty list gives
        /// false, and any type other than the two lists below throws.
        /// </summary>
        public bool constmethod_can_xls(object o)
        {
            if (o == null)
            {
                return false;
            }

            // The argument can be a playlist, queue, or other collection of objects. We
            // check for tracks because you can export a track to xls.

            if (o is IList<PlaylistItem>)
            {
                return ((IList<PlaylistItem>)o).Any(x => x.Track.Source == MediaSource.Library);
            }
            else if (o is IList<TrackLite>)
            {
                return ((IList<TrackLite>)o).Any(x => x.Source == MediaSource.Library);
            }
            else
            {
                throw new Exception(String.Format("Unknown Type {0}", o.GetType()));
            }
        }
    }
}
