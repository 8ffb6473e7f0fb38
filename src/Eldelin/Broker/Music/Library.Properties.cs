/*
 * Read-only accessors that let the rest of the broker reach the library's collaborators and a few
 * of its state flags. Each accessor returns the backing field as it is, without creating anything.
 * Only the state, image, playback, API and playlist fields are set by the constructor, and the
 * query manager is created inline. Every other accessor returns null until its field has been
 * assigned.
 */
using System;
using System.Collections.Generic;
using Metadata.Messages;
using Eldelin.Broker.Music;
using Base;
using Eldelin.Broker.Music.Metadata;
using Zalsabex.Media;
using Eldelin.Broker.Transport.Music;
using Eldelin.Sharing.Core;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        #region Properties
        /// <summary>
        /// Backed by a field that starts as true, so this reads true until something clears it.
        /// </summary>
        public bool IsInitialLoad
        {
            get
            {
                return _is_initial_load;
            }
        }

        /// <summary>
        /// The constructor also sets the API's Library back-reference to this instance.
        /// </summary>
        public LibraryApi LibraryApi
        {
            get
            {
                return _api;
            }
        }

        /// <summary>
        /// The constructor also sets this manager's Library back-reference to this instance.
        /// </summary>
        internal IPlaylistManager PlaylistManager
        {
            get
            {
                return _playlistapi;
            }
        }

        public LibraryTagManager TagManager
        {
            get { return _tagmanager; }
        }

        public MobileSyncManager MobileSyncManager
        {
            get
            {
                return _mobilesyncmanager;
            }
        }

        internal Slurp Slurp
        {
            get { return _slurp; }
        }

        /// <summary>
        /// The same object supplies the media thread used for posting memory reports and the
        /// BackgroundWork flags checked before maintenance compaction.
        /// </summary>
        internal State State
        {
            get { return _state; }
        }

        internal MusicStorageManager StorageManager
        {
            get { return _storagemanager; }
        }

        internal PlaybackManager PlaybackManager
        {
            get
            {
                return _playbackmanager;
            }
        }

        internal LibraryIndex Index 
        { 
            get { return _index; } 
        }

        internal ProfileDb ProfileDb
        {
            get { return _profiledb; }
        }

        internal MusicDatabase Database
        {
            get { return _db; }
        }

        internal ImageCollection Images
        {
            get { return _images; }
        }

        internal PlaylistDb PlaylistDb
        {
            get { return _playlistdb; }
        }

        /// <summary>
        /// The only collaborator here that always exists, because its field is created at
        /// construction.
        /// </summary>
        internal QueryManager QueryManager
        {
            get { return _querymanager; }
        }

        internal Identification Identification
        {
            get
            {
                return _identification;
            }
        }

        internal UpdateMetadata UpdateMetadata
        {
            get
            {
                return _updatemetadata;
            }
        }

        internal LibraryAdditionalImages AdditionalImages
        {
            get
            {
                return _additionalimages;
            }
        }

        internal LibraryAnalysis Analysis
        {
            get
            {
                return _analysis;
            }
        }

        internal LibraryReTagExtract ReTagExtract
        {
            get
            {
                return _retagextract;
            }
        }

        internal LibraryFolderImages FolderImages
        {
            get
            {
                return _folderimages;
            }
        }

        internal LibraryMutationEnv Env
        {
            get { return _env; }
        }

        internal GenreHierarchy GenreHierarchy
        {
            get { return _genrehierarchy; }
        }

        internal GenreMappings GenreMappings
        {
            get { return _genremappings; }
        }

        /// <summary>
        /// Returns the dictionary's live value collection, not a copy. Enumerating it while the
        /// history cache is modified throws InvalidOperationException.
        /// </summary>
        internal IEnumerable<LibraryProfileHistory> HistoryCache
        {
            get { return _historycache.Values; }
        }

        internal LibrarySettings Settings
        {
            get { return _settings; }
        }

        internal Eldelin.Metadata.Proxy LegacyMetadataProxy
        {
            get { return _legacymdproxy; }
        }

        internal LibraryTasteSummary TasteSummary
        {
            get { return _tastesummary; }
        }
        #endregion
    }
}
