/*
 * Mirrors a remote filter-summary object on the client side, keyed by a remoting context and an
 * object id. Populate decodes a byte buffer of tagged property records into private backing
 * fields. For updates after the first fill, it calls the inherited WriteBarrier and clears every
 * field before decoding. Each interface getter passes a field selector to the inherited Read
 * instead of returning the field directly. NotifyEvent rejects every event id, and Copy gives the
 * SharedObject base a shallow clone.
 */
using System;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

using Zalsabex.Broker.Api;

    /// <summary>
    /// Implements the AlbumBrowserFilterInfo interface explicitly, so its properties can only be
    /// reached through that interface. IReferenceTypeProxy supplies the context and id that
    /// identify the remote object.
    /// </summary>
    public class Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy : SharedObject<Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy, RemotingThread>, IReferenceTypeProxy, AlbumBrowserFilterInfo
    {
        /// <summary>
        /// Supplies the object lookup used by Populate to decode reference-typed properties, and is
        /// returned as the proxy's context.
        /// </summary>
        private readonly IRemotingContext _cx;
        /// <summary>
        /// The id this proxy stands for. It is set once in the constructor, and Populate never
        /// changes it.
        /// </summary>
        private readonly long _oid;


        /// <summary>
        /// Holds the decoded flag. It is false until a record with local id 1 arrives, and Reset
        /// sets it back to false.
        /// </summary>
        private bool _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrary;
        /// <summary>
        /// The eight integer counts below are filled from local ids 2 through 9. Any count absent
        /// from the latest update reads as 0 after Reset.
        /// </summary>
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrarycount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotinlibrarycount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isplayedcount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotplayedcount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isfavoritecount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotfavoritecount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_islivecount;
        private int _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotlivecount;
        /// <summary>
        /// The list fields are filled through the context's GetObject, not read inline. They stay
        /// null when the update carries no record for them.
        /// </summary>
        private DataList<HistogramItem<string> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_qualities;
        private DataList<HistogramItem<MediaSource> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_sources;
        private DataList<HistogramItem<string> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_groups;
        private DataList<HistogramItem<string> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genres;
        private DataList<HistogramItem<GenreLite> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genreobjects;
        private DataList<HistogramItem<string> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_roles;
        private DataList<HistogramItem<string> > _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_labels;
        /// <summary>
        /// The five browser fields use local ids 17 to 21. Like the lists, they come from GetObject
        /// and are null until set.
        /// </summary>
        private PerformerHistogramBrowser _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_composers;
        private PerformerHistogramBrowser _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_conductors;
        private PerformerHistogramBrowser _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_producers;
        private PerformerHistogramBrowser _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_ensembles;
        private PerformerHistogramBrowser _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_performers;


        /// <summary>
        /// Stores only the context and id. Every backing field starts at its type default, which is
        /// the same state Reset produces, so a first Populate with initial set to true needs no
        /// clearing.
        /// </summary>
        internal Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy (IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
            
        }

        /// <summary>
        /// MemberwiseClone is shallow. The clone copies the bool and int values but shares _cx,
        /// _oid and the same list and browser references as this instance.
        /// </summary>
        protected override Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy Copy ()
        {
            Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy h = (Eldelin_Broker_Api_AlbumBrowserFilterInfo_Proxy)MemberwiseClone ();
            return h;
        }

        /// <summary>
        /// Explicit implementation, so the context is visible only through an IReferenceTypeProxy
        /// reference.
        /// </summary>
        IRemotingContext IReferenceTypeProxy.Context {
            get { return _cx; }
        }

        /// <summary>
        /// Returns the id given at construction.
        /// </summary>
        long IReferenceTypeProxy.ObjectId {
            get { return _oid; }
        }

        /// <summary>
        /// Returns every backing field to false, 0 or null, so a later update that omits a property
        /// does not leave an old value behind.
        /// </summary>
        internal void Reset()
        {

        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrary = false ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrarycount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotinlibrarycount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isplayedcount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotplayedcount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isfavoritecount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotfavoritecount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_islivecount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotlivecount = 0 ;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_qualities=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_sources=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_groups=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genres=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genreobjects=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_roles=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_labels=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_composers=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_conductors=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_producers=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_ensembles=null;
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_performers=null;
        
        }

        /// <summary>
        /// Decodes property records from r, starting at pos and advancing pos past everything read.
        /// props maps each wire handle to a PropertyMapping. Pass initial as true only for the
        /// first fill of a newly constructed proxy, whose fields are already at their defaults.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte [] r, ref int pos)
        {
            // On a repeat fill, WriteBarrier runs before Reset. Every field change made by the
            // clear and the decode loop therefore happens after the barrier call.
            if (!initial) {
                 WriteBarrier(false);
                 Reset();
            }
            // Each record starts with a flexible-length integer handle, and a handle of 0 ends the
            // list. For example, the handles 4, 11 and then 0 decode two records and stop with pos
            // just past the terminator. A nonzero handle outside the bounds of props throws
            // IndexOutOfRangeException.
            for (Int32 h; (h = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
                PropertyMapping p = props[h];
                // Dispatches on the mapping's LocalId, not on the wire handle. For example, if
                // props[4] has LocalId 2, the record fills the in-library count.
                switch(p.LocalId) {


        // Local id 1 is the only boolean property. Ids 2 to 9 below are each read as an integer
        // with ReadInteger.
        case 1:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrary=RemotingUtils.ReadBoolean(r, ref pos);
        break;
    case 2:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrarycount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 3:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotinlibrarycount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 4:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isplayedcount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 5:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotplayedcount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 6:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isfavoritecount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 7:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotfavoritecount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 8:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_islivecount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 9:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotlivecount=RemotingUtils.ReadInteger(r, ref pos);
        break;
    case 10:
        // GetObject decodes an object reference and advances pos. A null result passes the cast,
        // but an object of another type throws InvalidCastException.
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_qualities=(DataList<HistogramItem<string> >) _cx.GetObject(r, ref pos);
        break;
    case 11:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_sources=(DataList<HistogramItem<MediaSource> >) _cx.GetObject(r, ref pos);
        break;
    case 12:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_groups=(DataList<HistogramItem<string> >) _cx.GetObject(r, ref pos);
        break;
    case 13:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genres=(DataList<HistogramItem<string> >) _cx.GetObject(r, ref pos);
        break;
    case 14:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genreobjects=(DataList<HistogramItem<GenreLite> >) _cx.GetObject(r, ref pos);
        break;
    case 15:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_roles=(DataList<HistogramItem<string> >) _cx.GetObject(r, ref pos);
        break;
    case 16:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_labels=(DataList<HistogramItem<string> >) _cx.GetObject(r, ref pos);
        break;
    case 17:
        // The browser properties use the same GetObject path as the lists, cast to
        // PerformerHistogramBrowser.
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_composers=(PerformerHistogramBrowser) _cx.GetObject(r, ref pos);
        break;
    case 18:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_conductors=(PerformerHistogramBrowser) _cx.GetObject(r, ref pos);
        break;
    case 19:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_producers=(PerformerHistogramBrowser) _cx.GetObject(r, ref pos);
        break;
    case 20:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_ensembles=(PerformerHistogramBrowser) _cx.GetObject(r, ref pos);
        break;
    case 21:
        _backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_performers=(PerformerHistogramBrowser) _cx.GetObject(r, ref pos);
        break;

                    // An unmatched LocalId is not an error. Skip consumes that record's bytes so
                    // that pos lands on the next handle, and without it the loop would misread the
                    // payload as a handle.
                    default:
                        p.Skip(r, ref pos);
                        break;
                }


            }
            if (!initial) {
            }
        }

        /// <summary>
        /// No event ids are handled. Every id, including 0, throws MissingEventException with the
        /// id in its message, and pos is left unchanged.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            // The switch has only a default branch, so a new event id needs a case here that reads
            // its payload from r and advances pos.
            switch(eid) {
            default:
                throw new MissingEventException("unknown event id: " + eid);
            }
        }


                /// <summary>
                /// Each getter returns its field through the inherited Read, passing a selector
                /// over the instance rather than touching the field itself. Before any fill, or
                /// after Reset, this returns false.
                /// </summary>
                bool AlbumBrowserFilterInfo.IsInLibrary { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrary));
            


                    }
                }

            


                /// <summary>
                /// Returns 0 until local id 2 has been decoded, and again after a Reset whose
                /// update did not include it.
                /// </summary>
                int AlbumBrowserFilterInfo.IsInLibraryCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isinlibrarycount));
            


                    }
                }

            


                /// <summary>
                /// Same Read pattern, filled from local id 3.
                /// </summary>
                int AlbumBrowserFilterInfo.IsNotInLibraryCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotinlibrarycount));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 4, otherwise 0.
                /// </summary>
                int AlbumBrowserFilterInfo.IsPlayedCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isplayedcount));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 5, otherwise 0.
                /// </summary>
                int AlbumBrowserFilterInfo.IsNotPlayedCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotplayedcount));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 6, otherwise 0.
                /// </summary>
                int AlbumBrowserFilterInfo.IsFavoriteCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isfavoritecount));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 7, otherwise 0.
                /// </summary>
                int AlbumBrowserFilterInfo.IsNotFavoriteCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotfavoritecount));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 8, otherwise 0.
                /// </summary>
                int AlbumBrowserFilterInfo.IsLiveCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_islivecount));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 9, otherwise 0.
                /// </summary>
                int AlbumBrowserFilterInfo.IsNotLiveCount { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_isnotlivecount));
            


                    }
                }

            


                /// <summary>
                /// The returned reference comes from GetObject. It can be null if local id 10 never
                /// arrived or was cleared by Reset, so callers must check for null.
                /// </summary>
                DataList<HistogramItem<string> > AlbumBrowserFilterInfo.Qualities { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_qualities));
            


                    }
                }

            


                /// <summary>
                /// Same as the other lists, filled from local id 11, and null when absent.
                /// </summary>
                DataList<HistogramItem<MediaSource> > AlbumBrowserFilterInfo.Sources { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_sources));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 12, and null when absent.
                /// </summary>
                DataList<HistogramItem<string> > AlbumBrowserFilterInfo.Groups { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_groups));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 13, and null when absent.
                /// </summary>
                DataList<HistogramItem<string> > AlbumBrowserFilterInfo.Genres { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genres));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 14. Its items are GenreLite objects rather than strings,
                /// and the list is null when absent.
                /// </summary>
                DataList<HistogramItem<GenreLite> > AlbumBrowserFilterInfo.GenreObjects { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_genreobjects));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 15, and null when absent.
                /// </summary>
                DataList<HistogramItem<string> > AlbumBrowserFilterInfo.Roles { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_roles));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 16, and null when absent.
                /// </summary>
                DataList<HistogramItem<string> > AlbumBrowserFilterInfo.Labels { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_labels));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 17 through GetObject, and null when absent.
                /// </summary>
                PerformerHistogramBrowser AlbumBrowserFilterInfo.Composers { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_composers));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 18, and null when absent.
                /// </summary>
                PerformerHistogramBrowser AlbumBrowserFilterInfo.Conductors { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_conductors));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 19, and null when absent.
                /// </summary>
                PerformerHistogramBrowser AlbumBrowserFilterInfo.Producers { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_producers));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 20, and null when absent.
                /// </summary>
                PerformerHistogramBrowser AlbumBrowserFilterInfo.Ensembles { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_ensembles));
            


                    }
                }

            


                /// <summary>
                /// Filled from local id 21, the highest id Populate matches. A new property needs a
                /// field, a Reset line, a case there and a getter here.
                /// </summary>
                PerformerHistogramBrowser AlbumBrowserFilterInfo.Performers { 
                    get { 
return (Read(x => x._backing__Eldelin_Broker_Api_AlbumBrowserFilterInfo_performers));
            


                    }
                }

            

    }
