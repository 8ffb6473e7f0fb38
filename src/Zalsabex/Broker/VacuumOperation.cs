/*
 * Vacuums an old LevelDb database into an optional new one, keyspace by keyspace. Each keyspace's
 * Vacuum receives this object, so vacuums of playlists, profiles, radio and music can record ids
 * through the Visit methods, and the later tiny-sooid, image and metadata vacuums can query them.
 * The visited sets are shared state that only grows during Run. Without a new database, Visit
 * calls record nothing and every new keyspace is null.
 */
using LevelDb;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Logging;
using System.Xml.Serialization;
using Base;
using Zalsabex;
using CalriRio;

namespace Zalsabex.Broker
{
    public class VacuumOperation
    {
	/// <summary>
	/// Metadata object ids are stored as Int64 and turned into Sooids in Run through the tiny-sooid
	/// mapping.
	/// </summary>
	readonly HashSet <long> _visited_metadata_objects = new HashSet <long> ();
	readonly HashSet <long> _visited_imageids = new HashSet <long> ();
	readonly HashSet <Int64> _visited_tinysooids = new HashSet <Int64> ();
	readonly HashSet <Sooid> _visited_sooids = new HashSet <Sooid> ();

	readonly KeySpace _ks_old_tinysooid;
	readonly KeySpace _ks_new_tinysooid;

	readonly KeySpace _ks_old_images;
	readonly KeySpace _ks_new_images;

	readonly KeySpace _ks_old_music;
	readonly KeySpace _ks_new_music;

	readonly KeySpace _ks_old_playlists;
	readonly KeySpace _ks_new_playlists;

	readonly KeySpace _ks_old_profiledata;
	readonly KeySpace _ks_new_profiledata;

	readonly KeySpace _ks_old_metadata_cache;
	readonly KeySpace _ks_new_metadata_cache;

	readonly KeySpace _ks_old_radio;
	readonly KeySpace _ks_new_radio;

	readonly LevelDb.Database _olddb;
	readonly LevelDb.Database _newdb;
	readonly string _datadir;

	public static readonly Logger Log = new Logger ("broker/database/vacuum");

	/// <summary>
	/// olddb must be non-null because its keyspaces are read directly; a null newdb leaves all new
	/// keyspaces null through the ?. operator.
	/// </summary>
	public VacuumOperation (string datadir, LevelDb.Database olddb, LevelDb.Database newdb = null)
	{
	    _datadir   = datadir;
	    _olddb     = olddb;
	    _newdb     = newdb;

	    _ks_old_images   = olddb.GetKeySpace (Database.KEYSPACE_IMAGES);
	    _ks_new_images   = newdb?.GetKeySpace (Database.KEYSPACE_IMAGES);

	    _ks_old_radio    = olddb.GetKeySpace (Database.KEYSPACE_RADIO);
	    _ks_new_radio    = newdb?.GetKeySpace (Database.KEYSPACE_RADIO);

	    _ks_old_tinysooid = olddb.GetKeySpace (Database.KEYSPACE_TINYSOOID);
	    _ks_new_tinysooid = newdb?.GetKeySpace (Database.KEYSPACE_TINYSOOID);

	    _ks_old_music     = olddb.GetKeySpace (Database.KEYSPACE_MUSIC);
	    _ks_new_music     = newdb?.GetKeySpace (Database.KEYSPACE_MUSIC);

	    _ks_old_playlists = olddb.GetKeySpace (Database.KEYSPACE_PLAYLISTS);
	    _ks_new_playlists = newdb?.GetKeySpace (Database.KEYSPACE_PLAYLISTS);

	    _ks_old_profiledata = olddb.GetKeySpace (Database.KEYSPACE_PROFILEDATA);
	    _ks_new_profiledata = newdb?.GetKeySpace (Database.KEYSPACE_PROFILEDATA);

	    _ks_old_metadata_cache = olddb.GetKeySpace (Database.KEYSPACE_METADATA_CACHE);
	    _ks_new_metadata_cache = newdb?.GetKeySpace (Database.KEYSPACE_METADATA_CACHE);
	}

	public void VisitSooid (Sooid? id)
	{
	    // Recording is skipped when there is no new database, so the DidVisit methods then return
	    // false for every id.
	    if (_newdb != null && id != null) {
		_visited_sooids.Add ((Sooid)id);
	    }
	}

	public void VisitTinySooid (Int64? id)
	{
	    if (_newdb != null && id != null) {
		_visited_tinysooids.Add ((Int64)id);
	    }
	}

	public void VisitImage (long? imageid)
	{
	    if (_newdb != null && imageid != null) {
		_visited_imageids.Add ((long)imageid);
	    }
	}

	public void VisitMetadataObject (Int64? id)
	{
	    if (_newdb != null && id != null) {
		_visited_metadata_objects.Add ((Int64)id);
	    }
	}

	public bool DidVisitImage (Int64 imageid)
	{
	    return _visited_imageids.Contains (imageid);
	}

	public bool DidVisitTinySooid (Int64 id)
	{
	    return _visited_tinysooids.Contains (id);
	}

	public bool DidVisitSooid (Sooid id)
	{
	    return _visited_sooids.Contains (id);
	}

	/// <summary>
	/// The four recording vacuums must run before TinySooidDb, ImageDatabase and
	/// MetadataObjectDatabase, which are handed this object after the visited sets are filled.
	/// </summary>
	public void Run ()
	{
	    System.GC.Collect ();

	    Zalsabex.Broker.Music.PlaylistDb.Vacuum (this, _ks_old_playlists, _ks_new_playlists);
	    Zalsabex.Broker.Music.ProfileDb.Vacuum (this, _ks_old_profiledata, _ks_new_profiledata);
	    Zalsabex.Broker.Radio.RadioDatabase.Vacuum (this, _ks_old_radio, _ks_new_radio);
	    Zalsabex.Broker.Music.MusicDatabase.Vacuum (this, _ks_old_music, _ks_new_music);

	    if (_newdb != null)
	    {
		Base.Log.WriteInfo ($"Visited {_visited_tinysooids.Count} tinysooids, {_visited_sooids.Count} sooids, and {_visited_imageids.Count} images");
	    }

	    // The returned map is needed below to turn the recorded Int64 metadata ids into Sooids.
	    var old_to_new_sooids = TinySooidDb.Vacuum (this, _ks_old_tinysooid, _ks_new_tinysooid);

	    ImageDatabase.Vacuum (this, _ks_old_images, _ks_new_images, _datadir);

	    // Ids with no entry in the map are dropped: if ids 5 and 9 were visited and only 5 is
	    // mapped, the set gets one Sooid.
	    var visited_objects = new HashSet <Sooid> ();
	    {
		foreach (var id in _visited_metadata_objects) {
		    Sooid realid;
		    if (old_to_new_sooids.TryGetValue (id, out realid)) {
			visited_objects.Add (realid);
		    }
		}
	    }

	    Zalsabex.Broker.Metadata.MetadataObjectDatabase.Vacuum (this, _ks_old_metadata_cache, _ks_new_metadata_cache, visited_objects);

	    // Compaction runs only on the new database, after every keyspace has been written.
	    if (_newdb != null) {
		Base.Log.WriteInfo ("Compacting...");
		_newdb.Compact ();
	    }

	    System.GC.Collect ();
	}
    }
}
