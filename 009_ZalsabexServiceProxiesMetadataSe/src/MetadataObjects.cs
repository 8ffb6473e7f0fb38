using System;
using System.Collections.Generic;
using MessagePack;

namespace Zalsabex.ServiceProxies.MetadataService2
{
    // The metadata objects the containers in MetadataClasses.cs carry. Keyed by member name like
    // the rest of the service's contracts, so fields the service sends and no member names are
    // skipped when reading.

    [MessagePackObject(true)]
    public class Album {
        public string albumId;
        public string title;
    }

    [MessagePackObject(true)]
    public class Track {
        public string trackId;
        public string albumId;
        public string performanceId;
        public string title;
    }

    [MessagePackObject(true)]
    public class Performer {
        public string performerId;
        public string name;
    }

    [MessagePackObject(true)]
    public class Work {
        public string workId;
        public string title;
    }

    [MessagePackObject(true)]
    public class Performance {
        public string performanceId;
        public string workId;
    }

    [MessagePackObject(true)]
    public class Genre {
    }

    [MessagePackObject(true)]
    public class GenreFull {
    }
}
