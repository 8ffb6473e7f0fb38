/*
 * Builds a confirmation view that pairs a set of files with the tracks of a chosen matching
 * edition, then commits that pairing as library edits. The editions are sorted by confidence and
 * the best one is selected. A rebuild then fills two parallel lists, tracks and files, of equal
 * length, where the items at the same index form one row. A row may hold an edition track with no
 * file, or a file with no edition track. Moving files, adding blank rows and editing blank track
 * rows change those lists and raise the album's Changed event, and committing walks the rows by
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zendazo;
using QuameRio;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models {

public class ConfirmationAlbum {

    public ConfirmationAlbum(long edit_albumid, IList<MatchingEdition> editions, IEnumerable<ExtendedTrackInfo> etrackinfos)
    {
        _edit_albumid = edit_albumid;
        _etrackinfos = etrackinfos;
        // Sorted with the highest confidence first, so index 0, which is selected below, is the
        // most confident edition.
        _all_editions = new ListDataSource<MatchingEdition>(editions.OrderByDescending(x => x.Confidence));
        _selected_edition_idx = 0;
        _selected_edition = _all_editions[0];
        _UpdateTrackToFileCorrespondence();
    }

    /// <summary>
    /// Recomputes which file goes with which edition track. Both row lists are replaced at the end,
    /// so any earlier moves, blank rows and typed values are discarded.
    /// </summary>
    private void _UpdateTrackToFileCorrespondence()
    {
        var tracks_to_files = new Dictionary<TrackLite, ConfirmationFile>();
        var files_without_tracks = new List<ConfirmationFile>();

        var helper = new ContiguousTrackHelper(false);
        foreach (var etrackinfo in _etrackinfos) {
            helper.Add(etrackinfo.Track.MediaNumber, etrackinfo.Track.TrackNumber);
        }

        // When the helper reports the files' media/track numbers as contiguous and there are
        // exactly as many files as edition tracks, files and tracks are each sorted by media
        // number, then track number, and paired by position. For example, the third file in that
        // order gets the third track even if their numbers differ.
        if (helper.IsContiguous && _etrackinfos.Count() == _selected_edition.Tracks.Count) {
            var files =
                from etrackinfo in _etrackinfos.OrderBy(x => x.Track.MediaNumber).ThenBy(x => x.Track.TrackNumber)
                select new ConfirmationFile(etrackinfo);
            var tracks =            
                (from track in _selected_edition.Tracks
                 orderby track.MediaNumber, track.TrackNumber
                 select track).ToList();
            var trackup = 0;
            foreach (var file in files) {
                tracks_to_files[tracks[trackup++]] = file;
            }
        }
        else {
            // Working set of edition tracks not yet claimed; each match removes its track, so no
            // two files get the same track.
            var tracks = new System.Collections.Generic.HashSet<TrackLite>(_selected_edition.Tracks);

            foreach (var etrackinfo in _etrackinfos) {
                var cfile = new ConfirmationFile(etrackinfo);

                // first pass, identify simplest cases (and save time)
                foreach (var track in tracks) {
                    // The track is removed from the set inside the loop, and break follows at
                    // once, so the enumeration never continues after the change.
                    if (track.MediaNumber == etrackinfo.Track.MediaNumber && track.TrackNumber == etrackinfo.Track.TrackNumber) {
                        tracks_to_files[track] = cfile;
                        tracks.Remove(track);
                        cfile = null;
                        break;
                    }
                }

                // With no exact number match, the title is tried. The fuzzy score keeps the
                // best-scoring track. The containment check keeps the first track whose title
                // appears in the file's title tag, or in its original path when the file has no
                // title tag.
                if (cfile != null) {
                    TrackLite fuzzy_track_match = null;
                    TrackLite contains_track_match = null;
                    var best_fuzz = 0;

                    foreach (var track in tracks) {
                        if (!tracks_to_files.ContainsKey(track)) {
                            if (cfile.Tags.Title != null) {
                                var current_fuzz = Eldelin.FuzzyStringCompare.CompareUnicode(track.Title, cfile.Tags.Title);
                                if (current_fuzz > best_fuzz) {
                                    best_fuzz = current_fuzz;
                                    fuzzy_track_match = track;
                                }
                                if (contains_track_match == null && cfile.Tags.Title.Contains(track.Title, StringComparison.OrdinalIgnoreCase)) {
                                    contains_track_match = track;
                                }
                            }
                            else if (cfile.Tags.OriginalPath != null) {
                                if (contains_track_match == null && cfile.Tags.OriginalPath.Contains(track.Title, StringComparison.OrdinalIgnoreCase)) {
                                    contains_track_match = track;
                                }
                            }
                        }
                    }

                    // A fuzzy score must exceed 50 to win. At 50 or below the containment match is
                    // used instead, and if there is neither, the file is left without a track.
                    if (best_fuzz > 50) {
                        tracks_to_files[fuzzy_track_match] = cfile;
                        tracks.Remove(fuzzy_track_match);
                        cfile = null;
                    }
                    else if (contains_track_match != null) {
                        tracks_to_files[contains_track_match] = cfile;
                        tracks.Remove(contains_track_match);
                        cfile = null;
                    }
                }

                if (cfile != null) {
                    files_without_tracks.Add(cfile);
                }
            }
        }

        // Every edition track gets a row, paired with its matched file or a blank placeholder
        // file. Unmatched files follow as extra rows with blank, editable tracks.
        _tracks = new ListDataSource<ConfirmationTrack>();
        _files = new ListDataSource<ConfirmationFile>();

        // The HashSet drops repeated references to the same track, so each distinct track yields
        // one row.
        foreach (var track in new System.Collections.Generic.HashSet<TrackLite>(_selected_edition.Tracks)) {
            _tracks.Add(new ConfirmationTrack(this, track));
            ConfirmationFile cfile;
            if (tracks_to_files.TryGetValue(track, out cfile)) {
                _files.Add(cfile);
            }
            else {
                _files.Add(new ConfirmationFile());
            }
        }
        foreach (var cfile in files_without_tracks) {
            _tracks.Add(new ConfirmationTrack(this));
            _files.Add(cfile);
        }
    }

    /// <summary>
    /// Raised after any change to the rows or the selected edition; track rows forward their own
    /// edits here.
    /// </summary>
    public event System.Action<ConfirmationAlbum> Changed;

    internal void OnChanged() {
        if (Changed != null) {
            Changed(this);
        }
    }

    public IDataSource property_all_editions {
        get { return _all_editions; }
    }

    public int property_selected_index {
        get { return _selected_edition_idx; }
        // Selecting another edition re-runs the matching from the original file list, so moves and
        // edits made under the previous edition are lost.
        set {
            _selected_edition_idx = value;
            _selected_edition = _all_editions[value];
            _UpdateTrackToFileCorrespondence();
            OnChanged();
        }
    }

    public MatchingEdition property_selected_edition {
        get { return _selected_edition; }
    }

    public IDataSource property_files {
        get { return _files; }
    }

    public IDataSource property_tracks {
        get { return _tracks; }
    }

    /// <summary>
    /// Only the file list is reordered, which changes the track each file lines up with; the track
    /// list stays put. For example, with files [a,b,c], moving a to index 2 gives [b,c,a], pairing
    /// b and c with tracks 0 and 1.
    /// </summary>
    public void method_move_file(ConfirmationFile file, int new_index)
    {
        _files.Remove(file);
        _files.Insert(new_index, file);
        OnChanged();
    }

    /// <summary>
    /// Adds a file and a track together, so the two lists keep the equal length that commit indexes
    /// by.
    /// </summary>
    public void method_add_blank_row()
    {
        _files.Add(new ConfirmationFile());
        _tracks.Add(new ConfirmationTrack(this));
        OnChanged();
    }

    /// <summary>
    /// Sends one library edit for the album and for each row that holds a real file. Rows with a
    /// blank placeholder file are skipped, so edition tracks without files produce no track edit.
    /// </summary>
    public void method_commit(Action<string> cb)
    {
        var edit = new LibraryEdit();
        var editalbum = new Zalsabex.Broker.Api.AlbumEdit {
            AlbumId = _edit_albumid,
            ClearMetadataEdits = true
        };
        edit.Albums.Add(editalbum);
        editalbum.MetadataAlbumId.ClearBaseValue = false;
        // The album is linked to the edition's id when it has one, otherwise to the id of the
        // edition's album.
        editalbum.MetadataAlbumId.EditValue = _selected_edition.AlbumEditionId ?? _selected_edition.Album.AlbumId;

        for (int ix = 0; ix < _tracks.Count; ix++) {
            var ct = _tracks[ix];
            var file = _files[ix];

            // Only existing files have track info to take a track id from, so placeholder rows are
            // passed over.
            if (file.property_exists) {
                var edittrack = new Zalsabex.Broker.Api.TrackEdit {
                    TrackId = file.TrackId,
                    ClearMetadataEdits = true
                };
                edit.Tracks.Add(edittrack);
                // A row bound to an edition track links the file's track to that metadata track. A
                // blank row instead writes whatever title and numbers were typed, and null fields
                // stay unset.
                if (ct.property_has_metadata) {
                    edittrack.MetadataTrackId.EditValue = ct.property_track.TrackId;
                }
                else {
                    if (ct.property_title != null) {
                        edittrack.Title.EditValue = ct.property_title;
                    }
                    if (ct.property_medianumber != null) {
                        edittrack.MediaNumber.EditValue = ct.property_medianumber.Value;
                    }
                    if (ct.property_tracknumber != null) {
                        edittrack.TrackNumber.EditValue = ct.property_tracknumber.Value;
                    }
                }
            }
        }

        // The callback gets only the status string of the broker's result.
        RootBase.Instance.Broker.Library.Edit(edit, delegate(Result res) {
            cb(res.Status);
        });
    }

    private long _edit_albumid;
    private IEnumerable<ExtendedTrackInfo> _etrackinfos;
    private ListDataSource<MatchingEdition> _all_editions;
    private MatchingEdition _selected_edition;
    private int _selected_edition_idx;
    private ListDataSource<ConfirmationFile> _files;
    private ListDataSource<ConfirmationTrack> _tracks;
}

/// <summary>
/// One file cell: either a real file read from its track info and tags, or a blank placeholder
/// whose property_exists is false and whose other values stay at their defaults.
/// </summary>
public class ConfirmationFile {

    public ConfirmationFile() {
        _exists = false;
        _source = MediaSource.None;
    }

    public ConfirmationFile(ExtendedTrackInfo extinfo) {
        _exists = true;
        _tags = new MusicTags(extinfo.FileTagsMulti, null);
        _path = extinfo.UserVisiblePath ?? "";
        _title = _tags.Title;
        // The tag value wins; the filename-derived number is used only when the tag number is
        // null.
        _medianum = _tags.MediaNumber ?? _tags.MediaNumberFromFilename;
        _tracknum = _tags.TrackNumber ?? _tags.TrackNumberFromFilename;
        // Milliseconds are turned into whole seconds by truncation: 215900 ms becomes 215.
        _length = (int)(_tags.BestEffortLengthMs / 1000.0);
        _file_tags = extinfo.FileTagsMulti;
        _source = extinfo.ContentSource;
        _extinfo = extinfo;

        {
            // The filename is the text after the last slash, so "a/b.mp3" gives "b.mp3". With no
            // slash, a slash only at the start, or a trailing slash, the whole path is kept.
            var index = _path.LastIndexOfAny(AlbumizerSession._slashes);
            if (index <= 0 || index == _path.Length - 1) {
                _filename = _path;
            }
            else {
                _filename = _path.Substring(index + 1);
            }
        }
    }

    public bool property_exists {
        get { return _exists; }
    }

    public string property_path {
        get { return _path; }
    }

    public string property_filename {
        get { return _filename; }
    }

    public string property_title {
        get { return _title; }
    }

    public int? property_medianumber {
        get { return _medianum; }
    }

    public int? property_tracknumber {
        get { return _tracknum; }
    }

    public int property_length {
        get { return _length; }
    }

    public IList<System.Tuple<string/*name*/, string/*value*/>> property_file_tags {
        get { return _file_tags; }
    }

    public MediaSource property_source {
        get { return _source; }
    }

    /// <summary>
    /// Reads through the stored track info, so it can only be used on files built from one; commit
    /// checks property_exists before reading it.
    /// </summary>
    internal long TrackId {
        get { return _extinfo.Track.TrackId; }
    }

    internal MusicTags Tags {
        get { return _tags; }
    }

    private bool _exists;
    private MusicTags _tags;
    private string _path;
    private string _filename;
    private int _length;
    private string _title;
    private int? _medianum;
    private int? _tracknum;
    private IList<Tuple<string, string>> _file_tags;
    private MediaSource _source;
    private ExtendedTrackInfo _extinfo;
}

/// <summary>
/// One track cell: either bound to an edition track, with read-only title and numbers, or a blank
/// row whose title and numbers the user fills in.
/// </summary>
public class ConfirmationTrack {

    public ConfirmationTrack(ConfirmationAlbum album) {
        _album = album;
        _title = null;
    }

    public ConfirmationTrack(ConfirmationAlbum album, TrackLite track) {
        _album = album;
        _track = track;
    }

    public event System.Action<ConfirmationTrack> Changed;

    /// <summary>
    /// Every edit also notifies the owning album, so listeners on the album see row-level changes.
    /// </summary>
    private void OnChanged() {
        if (Changed != null) {
            Changed(this);
        }
        _album.OnChanged();
    }

    public bool property_has_metadata {
        get { return _track != null; }
    }

    public string property_title {
        get { return _title; }
        // Setting a value on a row bound to an edition track throws InvalidOperationException;
        // only blank rows accept edits.
        set { if (_track != null) { throw new InvalidOperationException(); } _title = value; OnChanged(); }
    }

    public int? property_medianumber {
        get { return _medianumber; }
        set { if (_track != null) { throw new InvalidOperationException(); } _medianumber = value; OnChanged(); }
    }

    public int? property_tracknumber {
        get { return _tracknumber; }
        set { if (_track != null) { throw new InvalidOperationException(); } _tracknumber = value; OnChanged(); }
    }

    public TrackLite property_track {
        get { return _track; }
    }

    private ConfirmationAlbum _album;
    private TrackLite _track;
    private string _title;
    private int? _medianumber;
    private int? _tracknumber;
}

}
