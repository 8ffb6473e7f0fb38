/*
 * Exposes a media library, described by an XML file found under a configured directory, as a
 * storage backend. A timer polls whether that XML is readable; clients register for change
 * detection; and a queue runs initialization, scans and teardown on one worker at a time. Each
 * scan parses the XML and compares it with an in-memory cache by stamping every node it sees with
 * the current sequence number. It then reports additions, removals and modifications to every
 * registered client. Key lookups run on pool threads against the same cache and build MediaFile
 * objects from format and tag extraction, with embedded cover art exposed as separate keyed
 * entries.
 */
using Base;
using Base.IO;
using Zalsabex.Logging;
using Zalsabex.Media;
using Zalsabex.Storage;
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.Collections.Generic;

namespace Zalsabex.Storage {
    using ServiceManager = Zalsabex.Media.ServiceManager;
    using Status = Zalsabex.Media.Status;

    public class ITunesStorage : IStorageBackend, IDisposable {
        public static Logger Logger = StorageUtils.Logger.WithPrefix("itunes");

        public Guid                       UniqueId { get; private set; }
        public StorageBackendType         Type { get; private set; }
        public string                     DisplayName { get; private set; }
        public bool                       IsAvailable { get; private set; }
        public string ReasonForNotAvailable { get; private set; }
        public event StorageBackendAvailabilityChangedDelegate AvailabilityChanged;

        public bool                       SupportsRealTimeWatching { get { return true; } }
        public bool                       SupportsForceScan        { get { return true; } }
        /// <summary>
        /// Queues a full scan with UpdateStatus set, so scanning-progress events fire. The scan
        /// runs later on the work thread, not on the caller's thread.
        /// </summary>
        public void                       ForceScan()              { _EnqueueWorkNoDupe(new WorkItem(_ScanITunesLibrary, new WorkArgs { UpdateStatus = true })); }

        string IStorageBackend.PathPrefixKey { get { return ""; } }

        /// <summary>
        /// Captured at construction. AvailabilityChanged is posted here, so its handlers run on the
        /// constructing thread's context rather than on the timer thread.
        /// </summary>
        CallingThread							  _cx;
        List<StorageClient>                       _clients;
		object              _worklock      = new object();
		bool                                      _isinitialized;
		/// <summary>
		/// Scan generation. A pass stamps every node it sees with this value and increments it at
		/// the end, so any cached node whose Seq differs was not seen. For example, after a pass
		/// with _seq 3 completes, unseen nodes still carry 2 or lower and _seq becomes 4.
		/// </summary>
		uint								      _seq = 1;
		/// <summary>
		/// Set when the XML parse completes, even if the parse failed, and reset by _Uninitialize.
		/// GetLocalPathSync waits on it with no timeout.
		/// </summary>
		ManualResetEvent							_libraryloaded;
		/// <summary>
		/// Progress counter and throttle time for scanning-progress events. They are touched only
		/// by scans that have UpdateStatus set.
		/// </summary>
		int											_scanned_file_count;
		DateTime									_last_onscanningdisk;
		ITunesCache							      _itunescache;

		/// <summary>
		/// Pending work items. Together with _threadcount this keeps at most one worker thread
		/// running, so queued items execute one at a time in FIFO order.
		/// </summary>
		Queue<WorkItem>						      _workqueue;
		int											_threadcount;
		/// <summary>
		/// Counts unhandled worker exceptions over the object's lifetime. The sixth one halts
		/// availability checking.
		/// </summary>
		int											_exceptioncount;

		object                                      _disposedlock  = new object();
		/// <summary>
		/// Polled by scan loops and callbacks so they abandon work early. It is set when the last
		/// client leaves and by _Uninitialize, and cleared by _Initialize.
		/// </summary>
		bool                                      _shutdown;
		Timer                                       _availabletimer;
        Timer                                       _xmlwatchtimer;
		bool                                      _disposed;

		string                                      BaseDirectory;
		object                                      _xmlpathlock   = new object();
		string                                      _itunesxmlpath;
		object                                      _availabilitylock = new object();
		/// <summary>
		/// Once true, _CheckITunesAvailable returns immediately on every later call, so IsAvailable
		/// and the reason stay frozen.
		/// </summary>
		bool                                        _halted;


		/// <summary>
		/// Starts the availability timer at once and then every 5 seconds. The constructor waits up
		/// to 500 ms for the first successful check. If that check is slower or throws, the
		/// constructor returns with IsAvailable false and the reason "Initializing".
		/// </summary>
		public ITunesStorage( ITunesStorageConfig config ) {
			_cx = CallingThread.Current;
			_clients = new List<StorageClient>();
			_workqueue = new Queue<WorkItem>();
            UniqueId = config.UniqueId;
            DisplayName = config.DisplayName;
            Type = StorageBackendType.ITunes;
			BaseDirectory = Path.GetFullPath( config.LibraryPath );
			IsAvailable = false;
			ReasonForNotAvailable = "Initializing";
			_libraryloaded = new ManualResetEvent( false );

			// Fire-and-forget cleanup on the pool; the constructor does not wait for it.
			ThreadUtil.QueueUserWorkItem( c => { TemporaryImageCache.CleanImageTempDirOnce(); }, null, null );

			ManualResetEvent first_availability_event = new ManualResetEvent( false );

			_availabletimer = new Timer(
				c => {
					try {
						_CheckITunesAvailable(true);
						// Signalled only after a check completes without throwing. An exception
						// leaves the constructor waiting the full 500 ms.
						first_availability_event.Set();
					} catch( Exception e ) {
						Log.WriteException( "ITunesStorage::_availabletimer", e );
					}
				},
				null,
				0,
				5000 );

			first_availability_event.WaitOne( 500 );
		}

		/// <summary>
		/// Throws when the library is unavailable. Otherwise it registers the client and queues an
		/// initial scan for it. The returned client is the handle whose removal ends detection.
		/// </summary>
		public IEndChangeDetection BeginChangeDetection( IEnumerable<ExistingMediaFile> existing_files
			, StorageBackendMediaFilesAddedDelegate cb_added
			, StorageBackendMediaFilesRemovedDelegate cb_removed
			, StorageBackendMediaFilesModifiedDelegate cb_modified ) {
			if( !IsAvailable ) throw new BackendUnavailableException();

			StorageClient client = new StorageClient( this, existing_files, cb_added, cb_removed, cb_modified );

			// Removing a client that is not in the list throws, including a second removal of the
			// same client. When the last client leaves, _shutdown is set at once so running loops
			// stop, and _Uninitialize is queued behind any pending work.
			client.Removed += c => {
				lock( _clients ) {
					if( !_clients.Remove( c ) ) throw new InvalidOperationException( "EndChangeDetection called on client that has not begun change detection" );

					if( _clients.Count == 0 ) {
						_shutdown = true;
						_EnqueueWork(new WorkItem( _Uninitialize, new WorkArgs() ));
					}
				}
			};

			// Adding and queuing under the same lock as the Removed handler keeps this initial
			// scan ordered relative to any _Uninitialize queued by a concurrent removal.
			lock( _clients ) {
				_clients.Add( client );
				// If the backend is not yet initialized, _InitialScan only runs _Initialize, whose
				// full scan does the reporting.
				_EnqueueWork(new WorkItem( _InitialScan, new WorkArgs { Client = client, ExistingFiles = existing_files } ));
			}

			return client;
		}

		/// <summary>
		/// Runs on a pool thread and posts the result back to the caller's CallingThread. A key
		/// that throws is logged and skipped, so the list can be shorter than the input. Entries
		/// follow input order, and a track's embedded-image entry comes right after the track.
		/// </summary>
		public void GetMediaFiles( IEnumerable<Sooid> filekeys, Callback<IList<MediaFile>> cb_file ) {
			if( !IsAvailable ) throw new BackendUnavailableException();

			CallingThread cx = CallingThread.Current;

			ThreadUtil.QueueUserWorkItem( c => {
				List<MediaFile> ret = new List<MediaFile>();

				foreach( Sooid filekey in filekeys ) {
					try {
						if( StorageUtils.IsPlaylistFileKey( filekey ) ) {
							// Blocks, polling, until the backend is initialized. It throws for an
							// unknown key, which lands in the catch below.
							PlaylistNode pn = _PlaylistForKey( filekey );

							MediaFile playlist_file = _GetMediaFile( pn );
							if( playlist_file == null ) continue;

							ret.Add( playlist_file );
						} else {
							TrackNode tn;
							bool embeddedimage;

							_TrackForKey( filekey, out tn, out embeddedimage );

							// An embedded-image key adds its image entry on its own. Image entries
							// are also added alongside their audio track when its tags list
							// "imagefilekeys".
							if( embeddedimage ) {
								MediaFile image_file = _GetMediaFileForEmbeddedImage( tn, null );
								if( image_file != null ) ret.Add( image_file );
							} else {
								MediaFile normal_file = _GetMediaFile( tn );
								if( normal_file == null ) continue;

								ret.Add( normal_file );

								if( normal_file.Tags.ContainsKey( "imagefilekeys" ) ) {
									MediaFile embedded_file = _GetMediaFileForEmbeddedImage( tn, new Tags( normal_file.Tags ) );
									if( embedded_file != null ) ret.Add( embedded_file );
								}
							}   
						}
					} catch( Exception e ) {
						Logger.WriteError( e.ToString() );
					}
				}

				// Always posted, even when every key failed, so the callback receives a list that
				// may be empty.
				cx.Post( () => cb_file( ret ), null, null );
			}, null, null );
		}

		public void GetDisplayPathOrUrl( Sooid filekey, Callback<string> cb_path ) {
			GetLocalPath( filekey, cb_path );
		}
		public string GetDisplayPathOrUrlSync( Sooid filekey ) {
			return GetLocalPathSync( filekey );
		}

		/// <summary>
		/// Asynchronous wrapper around GetLocalPathSync. The callback gets null on any failure,
		/// including availability dropping after the check at the top.
		/// </summary>
		public void GetLocalPath( Sooid filekey, Callback<string> cb_path ) {
			if( !IsAvailable ) throw new BackendUnavailableException();

			CallingThread cx = CallingThread.Current;

			ThreadUtil.QueueUserWorkItem( c => {
				try {
					string path = GetLocalPathSync( filekey );
					cx.Post( () => cb_path( path ), null, null );
				} catch( Exception e ) {
					Logger.WriteError( e.ToString() );
					cx.Post( () => cb_path( null ), null, null );
				}
			}, null, null);
		}

		/// <summary>
		/// Blocks until the library XML has been parsed at least once, then resolves the key.
		/// Embedded-image keys return a path produced by TemporaryImageCache.ExtractTagImage from
		/// the audio file. Playlist and unknown keys are logged and return null. The availability
		/// check sits outside the try, so that exception reaches the caller.
		/// </summary>
		public string GetLocalPathSync( Sooid filekey ) {
			if( !IsAvailable ) throw new BackendUnavailableException();
			_libraryloaded.WaitOne();

			try {
				if( StorageUtils.IsPlaylistFileKey( filekey ) ) throw new InvalidOperationException( "cannot get local path for playlist" );

				TrackNode tn;
				bool embeddedimage;

				_TrackForKey( filekey, out tn, out embeddedimage );

				return embeddedimage ? TemporaryImageCache.ExtractTagImage( tn.Path, null, null, null ) : tn.Path;
			} catch( Exception e ) {
				Logger.WriteError( e.ToString() );
				return null;
			}
		}



		/// <summary>
		/// Repeat calls return at once. _Uninitialize runs before _disposed is set because it
		/// returns early once disposed. Its nested lock on _disposedlock is re-entrant on the same
		/// thread.
		/// </summary>
		public void Dispose() {
			lock( _disposedlock ) {
				if( _disposed ) return;

				_Uninitialize( null );
				_disposed = true;

				_isinitialized = false;
				_libraryloaded.Dispose();
				_availabletimer.Dispose();
			}
		}

		/// <summary>
		/// Counts the track entries in the XML under librarypath on a pool thread. count_cb
		/// receives (count, done): progress at most every 100 ms with done false, then a final call
		/// with done true. It gets (0, true) when no XML is found and the partial count with true
		/// after an error.
		/// </summary>
		public static void GetEstimatedFileCount( string librarypath, Action<int,bool> count_cb ) {
			CallingThread.Current.DoThreadPoolWork( cx => {
				int totalcount = 0;

				try {
					string trackpath = Zalsabex.ITunes.GetITunesXmlPath( librarypath );
					if( trackpath == null ) {
						Logger.WriteWarning( "GetEstimatedFileCount: no itunes xml found" );
						cx.Post( () => count_cb( 0, true ), null, null );
						return;
					}

					DateTime lastfire = DateTime.Now;
					Action maybeFireEvent = () => {
						if( (DateTime.Now - lastfire).TotalMilliseconds >= 100 ) {
							lastfire = DateTime.Now;
							cx.Post( () => count_cb( totalcount, false ), null, null );
						}
					};

					// Scans elsewhere in this class return _shutdown from these callbacks, using
					// the result as a stop flag; the track callback returns false so counting
					// continues, while the playlist callback returns true.
					ITunesUtils.ScanITunesXml( trackpath, tn => { totalcount++; maybeFireEvent(); return false; }, pn => true, failed => { } );

					cx.Post( () => count_cb( totalcount, true ), null, null );
				} catch( Exception e ) {
					Logger.WriteError( "Error getting estimated file count: " + (e == null ? null : e.ToString()) );
					cx.Post( () => count_cb( totalcount, true ), null, null );
				}
			} );
		}

		/// <summary>
		/// Appends the item and then tries to start a worker. _SpinWorkQueue takes the lock itself.
		/// </summary>
		void _EnqueueWork( WorkItem work ) {
			lock( _worklock ) {
				_workqueue.Enqueue( work );
			}
			_SpinWorkQueue();
		}

		/// <summary>
		/// Skips the item if one already waiting compares equal under ==. The item currently
		/// running has already been dequeued, so it does not count.
		/// </summary>
		void _EnqueueWorkNoDupe( WorkItem work ) {
			lock( _worklock ) {
				foreach( WorkItem item in _workqueue )
					if( item == work ) return;
				_workqueue.Enqueue( work );
			}
			_SpinWorkQueue();
		}

		/// <summary>
		/// Starts a fresh background thread for the head item only when no worker is active. When
		/// that thread finishes, it decrements the count and calls back in here under the lock,
		/// which is re-entrant, to start the next item.
		/// </summary>
		void _SpinWorkQueue() {
			lock( _worklock ) {
				if( _threadcount >= 1 ) return;
				if( _workqueue.Count == 0 ) return;

				WorkItem work = _workqueue.Dequeue();
				_threadcount++;

				Logger.WriteDebug( "Start work: " + work );

				Thread thread = new Thread( () => {
					try {
						work.Run();
					} catch( Exception e ) {
						Log.WriteException( "Unhandled storage exception", e );

						// tells CheckAvailable that something exploded, and to halt if that persists
						bool shouldhalt = Interlocked.Increment( ref _exceptioncount ) > 5;
						_CheckITunesAvailable( true, true, "Unexpected Error #39894110", shouldhalt );

						// not in the availability lock
						if( !shouldhalt ) CallingThread.Current.AddOneShotTimer( 500, () => _CheckITunesAvailable( true ) );
					}

					lock( _worklock ) {
						_threadcount--;
						_SpinWorkQueue();
					}
				} ){ IsBackground = true };

				thread.Start();
            }
        }


		/// <summary>
		/// Runs on the worker thread. It creates the XML watch timer disabled, builds the cache
		/// seeded with the client's existing files, and runs a full scan with progress reporting.
		/// Only then does it start the watch timer every 2.5 seconds. _isinitialized is set last,
		/// so key lookups wait until the first scan has filled the cache.
		/// </summary>
		void _Initialize(IWorkArgs iargs) {
			WorkArgs args = iargs as WorkArgs;

			_shutdown =	false;

			Logger.WriteDebug( "Start queuing iTunes events" );
			
			FileInfo fi = new FileInfo( ITunesXmlPath );
			// The baseline is the write time at initialization, so only writes after this point
			// trigger a rescan; the full scan below covers everything earlier.
			DateTime lastscan = fi.LastWriteTime;

			_xmlwatchtimer = new Timer( c => {
				try {
					fi.Refresh();
					if( fi.Exists && fi.LastWriteTime > lastscan ) {
						// wait until its been at least 5 seconds since the library was modified.
						if( (DateTime.Now - fi.LastWriteTime).TotalMilliseconds > 5000 ) {
							_EnqueueWorkNoDupe(new WorkItem( _ScanITunesLibrary, new WorkArgs() ));
							lastscan = fi.LastWriteTime;
						}
					}
				} catch( Exception e ) {
					Log.WriteException("iTunes XML Watch Timer", e);
				}
			}, null, -1, -1 );


			Logger.WriteDebug( "Building track cache" );

			_itunescache = new ITunesCache( ITunesXmlPath );
			
			TrackNode.ITunesCache = _itunescache;
			PlaylistNode.ITunesCache = _itunescache;

			// Existing files become placeholder nodes holding only the key and the two times. The
			// scan then reports them as modified or removed instead of adding them again: a key
			// missing from the XML is left unstamped and removed, and a key whose times differ is
			// reported as modified.
			foreach(ExistingMediaFile efile in args.ExistingFiles) {
				if( StorageUtils.IsNormalFileKey( efile.Key ) ) {
					_itunescache.AddTrack( new TrackNode(efile.Key, efile.CreationTime, efile.ModificationTime ) );
				} else if( StorageUtils.IsPlaylistFileKey( efile.Key ) ) {
					_itunescache.AddPlaylist( new PlaylistNode( efile.Key, null, new List<TrackNode>() ) );
				} else {
					// On the worker thread this goes to _SpinWorkQueue's handler, which counts it
					// towards halting.
					throw new InvalidOperationException( "invalid media file key type" );
				}
			}

			_ScanITunesLibrary( new WorkArgs { UpdateStatus = true } );
			_xmlwatchtimer.Change( 2500, 2500 );

			_isinitialized = true;
		}

		/// <summary>
		/// Called from the queue and from Dispose. The flag is cleared first, so a second call
		/// returns early. Resetting _libraryloaded makes GetLocalPathSync block until a later scan
		/// parses the XML again.
		/// </summary>
		void _Uninitialize(IWorkArgs iargs) {
            if(!_isinitialized) return;
			_isinitialized = false;

			lock(_disposedlock) {
				if(_disposed) return;

				Logger.WriteDebug("Uninitialize");

				_libraryloaded.Reset();

				_shutdown = true;
                _xmlwatchtimer.Dispose();

				if( _itunescache != null ) _itunescache.Dispose();
				_itunescache = null;
			}
		}

		/// <summary>
		/// On first use this delegates entirely to _Initialize. Otherwise it compares the given
		/// existing files with the cache built for earlier clients. The resulting events go to
		/// every registered client, not only the new one.
		/// </summary>
		void _InitialScan(IWorkArgs iargs) {
			WorkArgs args = iargs as WorkArgs;

			if( !_isinitialized ) {
				Logger.WriteDebug( "Lazy initializing backend" );
				_Initialize( new WorkArgs { ExistingFiles = args.ExistingFiles } );
				return;
			}

			Dictionary<string,List<TrackNode>> dir_to_addtracks = new Dictionary<string,List<TrackNode>>();
			List<TrackNode> modtracks = new List<TrackNode>();
			List<Sooid> removetracks = new List<Sooid>();

			List<PlaylistNode> addplaylists = new List<PlaylistNode>();
			List<PlaylistNode> modplaylists = new List<PlaylistNode>();
			List<Sooid> removeplaylists = new List<Sooid>();

			foreach( ExistingMediaFile efile in args.ExistingFiles ) {
				if( _shutdown ) return;

				if( StorageUtils.IsNormalFileKey( efile.Key ) ) {
					TrackNode tn;

					if( _itunescache.TryGetTrack( efile.Key, out tn ) ) {
						// A known track counts as modified only when its creation or modification
						// time differs. It is stamped either way so the loop below skips it.
						if( efile.CreationTime != tn.CreationTime || efile.ModificationTime != tn.ModificationTime ) {
							modtracks.Add( tn );
						}
						tn.Seq = _seq;
					} else {
						removetracks.Add( efile.Key );
					}
				} else if( StorageUtils.IsPlaylistFileKey( efile.Key ) ) {
					PlaylistNode pn;

					if( _itunescache.TryGetPlaylist( efile.Key, out pn ) ) {
						// Every existing playlist found in the cache is reported as modified, with
						// no content comparison.
						modplaylists.Add( pn );
						pn.Seq = _seq;
					} else {
						removeplaylists.Add( efile.Key );
					}
				} else {
					throw new InvalidOperationException( "invalid media file key type" );
				}
			}

			foreach( TrackNode tn in _itunescache.Tracks ) {            
				if( _shutdown ) return;
				
				// Unstamped tracks are ones the client does not have, so they are added. Grouping
				// by directory keeps tracks from one folder next to each other when the lists are
				// flattened below.
				if( tn.Seq != _seq ) {
					string dir = LongPath.GetDirectoryName( tn.Path );
					if( !dir_to_addtracks.ContainsKey( dir ) ) dir_to_addtracks[dir] = new List<TrackNode>();
					dir_to_addtracks[dir].Add( tn );
				}
			}

			foreach( PlaylistNode pn in _itunescache.Playlists ) {
				if( _shutdown ) return;

				if( pn.Seq != _seq ) addplaylists.Add( pn );
			}

			if( _shutdown ) return;

			// Reporting order: track removals, then additions, then modifications, followed by the
			// same three for playlists. _AddFiles is called even with an empty list and skips it.
			if( removetracks.Count > 0 ) _RemoveFiles( new WorkArgs { TrackKeys = removetracks } );

			List<TrackNode> addtracks = new List<TrackNode>();
			foreach( var kvp in dir_to_addtracks ) addtracks.AddRange( kvp.Value );
			_AddFiles( new WorkArgs { Tracks = addtracks } );

			if( modtracks.Count > 0 ) _ModifyFiles( new WorkArgs { Tracks = modtracks } );

			if( removeplaylists.Count > 0 ) _RemoveFiles( new WorkArgs { PlaylistKeys = removeplaylists } );
			if( addplaylists.Count > 0 ) _AddFiles( new WorkArgs { Playlists = addplaylists } );
			if( modplaylists.Count > 0 ) _ModifyFiles( new WorkArgs { Playlists = modplaylists } );

			_seq++;
		}

		/// <summary>
		/// Parses the XML, stamping each node with _seq. Unknown keys are collected as additions.
		/// Known nodes are updated in place, and they are reported as modified only when their
		/// times change. Afterwards, any cached key left unstamped is removed. Example: cache {A,
		/// B} and XML {B, C} with B's times changed gives remove A, add C and modify B.
		/// </summary>
		void _ScanITunesLibrary(IWorkArgs iargs) {
			WorkArgs args = iargs as WorkArgs;      
 
			if( _shutdown ) return;

			Logger.WriteDebug( "Scanning iTunes Library..." );
			DateTime start = DateTime.Now;

			if (args.UpdateStatus) {
				_scanned_file_count = 0;
				_OnScanningDiskChanged( true, _scanned_file_count );
				_last_onscanningdisk = DateTime.UtcNow;
			}

			Dictionary<string,List<TrackNode>> addfiles = new Dictionary<string,List<TrackNode>>();
			List<TrackNode> modfiles = new List<TrackNode>();
			List<Sooid> removefiles = new List<Sooid>();

			List<PlaylistNode> addplaylists = new List<PlaylistNode>();
			List<PlaylistNode> modplaylists = new List<PlaylistNode>();
			List<Sooid> removeplaylists = new List<Sooid>();

			bool scanfailed = false;

			ITunesUtils.ScanITunesXml( ITunesXmlPath,
				tn => {
					if( args.UpdateStatus ) {
						_scanned_file_count++;
						DateTime now = DateTime.UtcNow;
						// Throttles progress events to at most one every half second; the count
						// itself still rises on each node.
						if ((now - _last_onscanningdisk).TotalSeconds > 0.5) {
							_OnScanningDiskChanged( true, _scanned_file_count );
							_last_onscanningdisk = now;
						}
					}

					tn.Seq = _seq;

					TrackNode oldtn;

					if( !_itunescache.TryGetTrack( tn.Key, out oldtn ) ) {
						string dir = LongPath.GetDirectoryName( tn.Path );
						if( !addfiles.ContainsKey( dir ) ) addfiles[dir] = new List<TrackNode>();
						addfiles[dir].Add( tn );
					} else {
						oldtn.Seq = tn.Seq;
						if( oldtn.CreationTime != tn.CreationTime || oldtn.ModificationTime != tn.ModificationTime ) {
							oldtn.CreationTime = tn.CreationTime;
							oldtn.ModificationTime = tn.ModificationTime;
							modfiles.Add( oldtn );
						}

						// Path, import date, composer and play count are refreshed on the cached
						// node without counting as a modification.
						oldtn.Path = tn.Path;
                        oldtn.ITunesImportDate = tn.ITunesImportDate;
						oldtn.Composer = tn.Composer;
						oldtn.PlayCount = tn.PlayCount;
					}

					return _shutdown;
				},
				pn => {
					if( args.UpdateStatus ) {
						_scanned_file_count++;
						DateTime now = DateTime.UtcNow;
						if ((now - _last_onscanningdisk).TotalSeconds > 0.5) {
							_OnScanningDiskChanged( true, _scanned_file_count );
							_last_onscanningdisk = now;
						}
					}

					pn.Seq = _seq;

					PlaylistNode oldpn;

					if( !_itunescache.TryGetPlaylist( pn.Key, out oldpn ) ) {
						addplaylists.Add( pn );
					} else {
						oldpn.Seq = pn.Seq;
						// The comparison uses the node's Equals. The name and track list are then
						// replaced whatever its result.
						if( !oldpn.Equals( pn ) ) modplaylists.Add( oldpn );

						oldpn.Name = pn.Name;
						oldpn.Tracks = pn.Tracks;
					}

					return _shutdown;
				},
				failed => {
					// Signalled whether or not parsing succeeded, so blocked GetLocalPathSync
					// callers resume. It is skipped after disposal because Dispose disposes the
					// event.
					if (!_disposed)
						_libraryloaded.Set();

					scanfailed = failed;
				} );

			if( _shutdown ) return;

			// A failed parse forces the backend unavailable with the default reason and ends
			// progress reporting. The cache and _seq are left untouched, so the next successful
			// scan repeats the full comparison.
			if( scanfailed ) {
				_CheckITunesAvailable(true, true);
				if (args.UpdateStatus)
					_OnScanningDiskChanged( false, null );
				return;
			}

			foreach( Sooid key in new List<Sooid>( _itunescache.TrackKeys ) ) {
				if( _itunescache.GetTrack( key ).Seq != _seq ) removefiles.Add( key );
			}

			foreach( Sooid key in new List<Sooid>( _itunescache.PlaylistKeys ) ) {
				if( _itunescache.GetPlaylist( key ).Seq != _seq ) removeplaylists.Add( key );
			}
			
			Logger.WriteDebug( "Done scanning in " + (DateTime.Now - start).TotalMilliseconds + " ms" );

			if( removefiles.Count > 0 ) _RemoveFiles( new WorkArgs { TrackKeys = removefiles } );

			List<TrackNode> addtracks = new List<TrackNode>();
			foreach( var kvp in addfiles ) addtracks.AddRange( kvp.Value );
			_AddFiles( new WorkArgs { Tracks = addtracks } );

			if( modfiles.Count > 0 ) _ModifyFiles( new WorkArgs { Tracks = modfiles } );

			if( removeplaylists.Count > 0 ) _RemoveFiles( new WorkArgs { PlaylistKeys = removeplaylists } );
			if( addplaylists.Count > 0 ) _AddFiles( new WorkArgs { Playlists = addplaylists } );
			if( modplaylists.Count > 0 ) _ModifyFiles( new WorkArgs { Playlists = modplaylists } );

			_seq++;

			if (args.UpdateStatus)
				_OnScanningDiskChanged( false, null );
        }


		/// <summary>
		/// Nodes enter the cache immediately. Building each MediaFile, which opens the file and
		/// extracts format and tags, is deferred into a LazyMediaFileGroup per Partition(30) chunk.
		/// The count given to each group is the number of nodes, even if fewer files are produced.
		/// </summary>
		void _AddFiles( IWorkArgs iargs ) {
			WorkArgs args = iargs as WorkArgs;

			if( args.Tracks != null && args.Tracks.Count > 0  ) {
				foreach( TrackNode tn in args.Tracks ) {
					Logger.WriteDebug( "OnTrackAdded: " + tn.Path );
					_itunescache.AddTrack( tn );
				}

				foreach( List<TrackNode> nodes in args.Tracks.Partition( 30 ) ) {
					_FireMediaFilesAdded( new LazyMediaFileGroup( () => {
							List<MediaFile> mfs = new List<MediaFile>();
							foreach( TrackNode tn in nodes ) {
								if( _shutdown ) break;

								MediaFile mf = _GetMediaFile( tn );

								// A track that yields no MediaFile is dropped from the cache when
								// the group is evaluated, so a later scan reports it as added
								// again if it is still in the XML.
								if( mf == null ) {
									_itunescache.RemoveTrack( tn.Key );
								} else {
									mfs.Add( mf );

									if( mf.Tags.ContainsKey("imagefilekeys") ) {
										MediaFile embedded_mf = _GetMediaFileForEmbeddedImage( tn, new Tags( mf.Tags ) );
										if( embedded_mf != null ) mfs.Add( embedded_mf );
									}
								}
							}

							return new MediaFileGroup( mfs );
						}, nodes.Count )
					);
				}
			}

			if( args.Playlists != null && args.Playlists.Count > 0 ) {
				foreach( PlaylistNode pn in args.Playlists ) {
					Logger.WriteDebug( "OnPlaylistAdded: " + pn.Name );
					_itunescache.AddPlaylist( pn );
				}

				_FireMediaFilesAdded( new LazyMediaFileGroup( () => {
						List<MediaFile> mfs = new List<MediaFile>();
						foreach( PlaylistNode pn in args.Playlists ) {
							if( _shutdown ) break;

							MediaFile mf = _GetMediaFile( pn );
							if( mf != null ) mfs.Add( mf );
						}

						return new MediaFileGroup( mfs );
					}, args.Playlists.Count )
				);
			}
		}

		/// <summary>
		/// Removes keys from the cache, then fires one removal event per list. If shutdown happens
		/// midway, the function returns without firing for that list.
		/// </summary>
		void _RemoveFiles( IWorkArgs iargs ) {
			WorkArgs args = iargs as WorkArgs;         

			if( args.TrackKeys != null ) {
				foreach( Sooid key in args.TrackKeys ) {
					if( _shutdown ) return;
					Logger.WriteDebug( "OnTrackRemoved: " + key );
					_itunescache.RemoveTrack( key );
				}
				if( args.TrackKeys.Count > 0 ) _FireMediaFilesRemoved( args.TrackKeys );
			}

			if( args.PlaylistKeys != null ) {
				foreach( Sooid key in args.PlaylistKeys ) {
					if( _shutdown ) return;
					Logger.WriteDebug( "OnPlaylistRemoved: " + key );
					_itunescache.RemovePlaylist( key );
				}
				if( args.PlaylistKeys.Count > 0 ) _FireMediaFilesRemoved( args.PlaylistKeys );
			}
		}

		/// <summary>
		/// Builds one modification group per kind. Playlist entries carry zero for both times.
		/// </summary>
		void _ModifyFiles( IWorkArgs iargs ) {
			WorkArgs args = iargs as WorkArgs;           

			if( args.Tracks != null ) {
				MediaFileModificationGroup mfmg = new MediaFileModificationGroup();

				foreach( TrackNode tn in args.Tracks ) {
					if( _shutdown ) return;
					Logger.WriteDebug( "OnTrackModified: " + tn.Path );
					mfmg.Add( new MediaFileModification( StorageUtils.MakeNormalFileKey( tn.Key ), tn.CreationTime, tn.ModificationTime ) );
				}

                if( mfmg.Count > 0 ) _FireMediaFilesModified( mfmg );
			}

			if( args.Playlists != null ) {
				MediaFileModificationGroup mfmg = new MediaFileModificationGroup();

				foreach( PlaylistNode pn in args.Playlists ) {
					if( _shutdown ) return;
					Logger.WriteDebug( "OnPlaylistModified: " + pn.Name );
					mfmg.Add( new MediaFileModification( StorageUtils.MakePlaylistFileKey( pn.Key ), 0, 0 ) );
				}

                if( mfmg.Count > 0 ) _FireMediaFilesModified( mfmg );
			}
		}

        /// <summary>
        /// Resolved lazily under a lock and cached once it is non-null. A null result is retried on
        /// the next access, but a resolved path is never re-resolved.
        /// </summary>
        string ITunesXmlPath {
            get {
                lock(_xmlpathlock) {
                    if (_itunesxmlpath == null) _itunesxmlpath = Zalsabex.ITunes.GetITunesXmlPath( BaseDirectory );
                }
                return _itunesxmlpath;
            }
        }

		/// <summary>
		/// Suppressed during shutdown. The event fires only when the scanning flag or the count
		/// actually changes, and it is raised on the calling thread, normally the worker.
		/// </summary>
		void _OnScanningDiskChanged( bool scanning, int? scanned_file_count ) {
			if( _shutdown ) return;
			if( IsScanningDisk != scanning || ScannedFileCount != scanned_file_count ) {
				IsScanningDisk = scanning;
				ScannedFileCount = scanned_file_count;
				IsScanningDiskChanged?.Invoke( this, scanning, scanned_file_count );
			}
		}

		/// <summary>
		/// Iterates under the _clients lock so registration cannot change mid-loop. Client handlers
		/// therefore run while that lock is held.
		/// </summary>
		void _FireMediaFilesAdded( LazyMediaFileGroup files ) {
            lock( _clients ) {
                foreach( StorageClient client in _clients ) {
                    client.FireMediaFilesAdded( files );
                }
			}
		}

		/// <summary>
		/// Every client receives the same key list instance.
		/// </summary>
		void _FireMediaFilesRemoved( List<Sooid> filekeys ) {
            lock( _clients ) {
                foreach( StorageClient client in _clients ) {
                    client.FireMediaFilesRemoved( filekeys );
                }
			}
		}

		void _FireMediaFilesModified( MediaFileModificationGroup files ) {
            lock( _clients ) {
                foreach( StorageClient client in _clients ) {
                    client.FireMediaFilesModified( files );
                }
			}
		}

		/// <summary>
		/// Returns null for non-audio paths, failed extraction, unsupported stream parameters, a
		/// missing signature or any exception. The file is opened once and used for both format and
		/// tag extraction. Library values then overwrite the file's tags, and a cover in the tags
		/// adds "imagefilekeys", which callers use to add the image entry.
		/// </summary>
		static MediaFile _GetMediaFile( TrackNode tn ) {
			try {
				if( !StorageUtils.IsAudioFile( tn.Path ) ) return null;

				using( Zalsabex.Media.MediaFile format_media_file = tn.OpenMediaFile() ) {
					AudioFileInfo file_properties;
					Status status = ServiceManager.AudioExtractionService.GetFileFormat( tn.Path, format_media_file, out file_properties );

					if( status != Status.Success ) {
						Logger.WriteWarning( "Failed to extract audio format from '" + tn.Path + "': " + status );
						return null;
					}

					if (!Support.IsFileStreamValid(file_properties)) {
						Logger.WriteWarning("Unsupported stream parameters'" + tn.Path + "'");
						return null;
					}

					Tags tags;
					status = ServiceManager.TagExtractionService.GetTags( tn.Path, format_media_file, out tags );

					if( status != Status.Success ) {
						Logger.WriteWarning( "Failed to read tags from '" + tn.Path + "': " + status );
						return null;
					}

					tn.UpdateSignature( tags );

					if( tn.Signature == null ) {
						Logger.WriteWarning( "Failed to compute signature: " + tn.Path );
						return null;
					}

					tags.Replace( "originalpath", tn.Path );
                    if( tn.ITunesImportDate != null ) tags.Replace( "itunesimportdate", tn.ITunesImportDate );
					if( tn.Composer != null ) tags.Replace( "composer", tn.Composer );
					if( tn.Grouping != null ) tags.Replace( "itunesgrouping", tn.Grouping );
					if( tn.PlayCount != null ) tags.Replace( "itunesplaycount", tn.PlayCount );
					if( tn.IsPodcast ) tags.Replace( "ispodcast", "true" );
					if( tn.IsAudioBook ) tags.Replace( "isaudiobook", "true" );
					if( tn.IsOtherNonmusic ) tags.Replace( "isothernonmusic", "true" );
					if( tags.CoverFormat != null ) tags.Replace( "imagefilekeys", Sooid.Encode( StorageUtils.MakeEmbeddedImageFileKey( tn.Key ) ) );

					StorageUtils.CopyFormatToTags( file_properties, tags );

					return new MediaFile( tn.Key,
						tn.Path,
						tn.Path,
						String.Empty,
						tn.CreationTime,
						tn.ModificationTime,
						tn.Signature,
						new FileInfo( tn.Path ).Length,
						StorageUtils.GetFileType( tn.Path ),
						tags );
				}
			} catch( Exception e ) {
				Log.WriteException( "can't get mediafile for track", e );
				return null;
			}
		}

		/// <summary>
		/// A playlist is a file-key-list entry: encoded track keys separated by newlines, with no
		/// path and zero times and size.
		/// </summary>
		static MediaFile _GetMediaFile( PlaylistNode pn ) {
			try {
				StringBuilder tracklist = new StringBuilder();
				foreach( TrackNode tn in pn.Tracks ) {
					tracklist.Append( Sooid.Encode( tn.Key ) + "\n" );
				}
                // Drops the trailing newline. An empty playlist yields an empty track list string.
                if( tracklist.Length > 0 ) tracklist.Length--;

				MultiDictionary<string, string> tags = new MultiDictionary<string, string>();
				tags.Replace( "playlistname", pn.Name );
				tags.Replace( "playlisttracks", tracklist.ToString() );

				return new MediaFile( pn.Key,
					null,
					null,
					null,
					0,
					0,
					pn.Signature,
					0,
					MediaFileType.Playlist_FileKeyList,
					tags );
			} catch( Exception e ) {
				Log.WriteException( "can't get mediafile for playlist", e );
				return null;
			}
		}

		/// <summary>
		/// Reuses the tags from the audio entry when they are given; otherwise it reads them from
		/// the file. A track whose tags have no cover format yields null. The entry's size, type
		/// and signature come from the cover fields of the tags.
		/// </summary>
		static MediaFile _GetMediaFileForEmbeddedImage( TrackNode tn, Tags tags ) {
			try {
				Sooid image_filekey = StorageUtils.MakeEmbeddedImageFileKey( tn.Key );
				Tags mf_tags = tags;

				if( tags == null ) {
					Status status = ServiceManager.TagExtractionService.GetTags( tn.Path, out mf_tags );
					if( status != Status.Success ) {
						Logger.WriteDebug( "Failed to read tags from '" + tn.Path + "': " + status );
						return null;
					}
				}

				if( mf_tags.CoverFormat == null ) {
					Logger.WriteWarning( "requested image info for track with no embedded cover: " + tn.Key.ToString() );
					return null;
				}

				long image_filesize = mf_tags.CoverSize.Value;
				MediaFileType image_filetype = StorageUtils.GetFileType( mf_tags.CoverFormat.Value );

				MultiDictionary<string, string> tagdict = new MultiDictionary<string, string>();
				tagdict.Replace( "originalpath", _FakeImagePathFromAudioPath( tn.Path ) );
				tagdict.Replace( "imagetype", "frontcover" );
				return new MediaFile( image_filekey,
					tn.Path,
					tn.Path,
					string.Empty,
					tn.CreationTime,
					tn.ModificationTime,
					mf_tags.CoverSignature,
					image_filesize,
					image_filetype,
					tagdict
				);
			} catch( Exception e ) {
				Log.WriteException( "can't get mediafile for embedded image", e );
				return null;
			}
		}

		static string _FakeImagePathFromAudioPath( string filepath ) {
			String dir = LongPath.GetDirectoryName( filepath );
			String file = LongPath.GetFileName( filepath );
			// For example, a directory Music with file a.mp3 gives the full path of Music joined
			// with "embeddedimage__a.mp3".
			return Path.GetFullPath( Path.Combine( dir, "embeddedimage__" + file ) );
		}

		// WARNING this function calls back to the track manager, so don't call it in the _OnScanningDisk
		// callback or while any lock is held
		void _CheckITunesAvailable(bool notify, bool force_unavailable = false, string reason = null, bool halt = false) {
			// Check to see if the iTunes storage is available every so often.

			string ITUNES_NO_LIBRARY = "iTunes Library XML not found in " + BaseDirectory;

			lock(_availabilitylock) {
				// if we've halted, just return
				if( _halted ) return;

				// if halt is true, or we're already halted, we want to halt
				_halted |= halt;

				// The previous value is kept so that only real transitions notify listeners.
				bool was_available = IsAvailable;

				// Used after failed scans and worker exceptions. Without a reason, the "not found"
				// message is used.
				if( force_unavailable ) {
					IsAvailable = false;
					ReasonForNotAvailable = reason ?? ITUNES_NO_LIBRARY;
				} else {
					// Available only when the XML path resolves and is readable. The reason is
					// cleared on success.
					IsAvailable = (ITunesXmlPath != null) && ITunesUtils.IsReadable(ITunesXmlPath);
                    ReasonForNotAvailable = IsAvailable ? null : ITUNES_NO_LIBRARY;
				}

				// avoid calling AvailabilityChanged unless the IsAvailable state has actually changed
				if( was_available != IsAvailable ) {
	                if( notify && AvailabilityChanged != null ) {
						if( IsAvailable ) Logger.WriteDebug( "Backend available" );
						else Logger.WriteDebug( "Backend not available: " + ReasonForNotAvailable );
	                    // The posted lambda reads IsAvailable and ReasonForNotAvailable when it
	                    // runs on _cx, not when it is posted.
	                    _cx.Post(() => AvailabilityChanged( this, IsAvailable, ReasonForNotAvailable), null, null);
	                }
				}
			}
        }

        /// <summary>
        /// Polls every 100 ms until initialized, with no timeout. Embedded-image keys are mapped
        /// back to their track key, and the out flag records which kind was asked for. An unknown
        /// key throws.
        /// </summary>
        void _TrackForKey( Sooid filekey, out TrackNode tn, out bool isembeddedimage ) {
			while( !_isinitialized ) Thread.Sleep( 100 );

			isembeddedimage = StorageUtils.IsEmbeddedImageKey( filekey );

			Sooid trackkey = isembeddedimage ? StorageUtils.MakeNormalFileKey( filekey ) : filekey;

			tn = null;
			if( !_itunescache.TryGetTrack( trackkey, out tn ) ) throw new Exception( "filekey not found" );
		}

		/// <summary>
		/// Waits in the same way as _TrackForKey, then throws if the key is not a cached playlist.
		/// </summary>
		PlaylistNode _PlaylistForKey( Sooid filekey ) {
			while( !_isinitialized ) Thread.Sleep( 100 );

			PlaylistNode pn = null;
			if( !_itunescache.TryGetPlaylist( filekey, out pn ) ) throw new Exception( "filekey not found" );

			return pn;
		}

		public static bool IsITunesInstalled() {
			return Zalsabex.ITunes.IsITunesInstalled();
		}

		public static string GetStandardITunesLibraryPath() {
			return Zalsabex.ITunes.GetStandardITunesLibraryPath();
		}

		/// <summary>
		/// Updated only by _OnScanningDiskChanged. ScannedFileCount is null once a scan has ended.
		/// </summary>
		public bool                       IsScanningDisk { get; private set; }
		public int?                       ScannedFileCount { get; private set; }
		public event StorageBackendIsScanningDiskChangedDelegate IsScanningDiskChanged;

		/// <summary>
		/// Always reports NotSupported with null data.
		/// </summary>
		public DeletePreviewStatus PreviewDelete( Sooid filekey, out IDictionary<string,string> data ) {
			data = null;
			return DeletePreviewStatus.NotSupported;
		}

		/// <summary>
		/// Deletion is not supported. The method yields one FailedNotSupported per key, and only when the
		/// result is enumerated.
		/// </summary>
		public IEnumerable<DeleteStatus> Delete( IEnumerable<Sooid> filekeys ) {
			foreach( Sooid filekey in filekeys ) {
				yield return DeleteStatus.FailedNotSupported;
			}
		}
    }
}
