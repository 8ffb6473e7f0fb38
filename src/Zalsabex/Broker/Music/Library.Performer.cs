/*
 * Keeps one performer of the music library in memory and derives its browse, sort and per-profile
 * data. `_Load` copies a `PerformerLiteData` record into the fields, keeps the library's id index
 * pointing at this object for its own id and every source id, and resolves places, genres and
 * related performers. While the performer has references, `OnAlive` and `OnDead` add and remove
 * the back-links and retains held on those objects, so every field change is wrapped between the
 * two. `OnCompute` rebuilds aggregates (play sums, favorite counts, local genres, export flags,
 * periods, merged genre list) from main albums and works. Albums, credits and works register
 * themselves through the Add/Remove methods, and each of those calls `WriteBarrier` before
 * changing a field.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Concurrency;
using Eldelin;
using Zalsabex.Storage;
using Base;
using Zalsabex;
using CalriRio;
using Zalsabex.Metadata;
using Zalsabex.Audio;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;
using GenreAssociationType = Eldelin.Broker.Music.GenreAssociationType;
using LocalizationPicker = Zalsabex.Broker.Api.LocalizationPicker;

namespace Zalsabex.Broker.Music
{
#line 3803 "Backstage/Broker/Core/Music/Library.Performer.cs"
/// <summary>
/// A performer as the library holds it: mutable fields set by loading and by albums, credits and
/// works, and read-only views for the broker API and for sorting.
/// </summary>
public class LibraryPerformer : LibraryObject<LibraryPerformer>, PerformerLite, PerformerBase, FavoriteLite, ListenLaterLite, IComparable<LibraryPerformer>, IToPersistentId<PersistentPerformerId, TinyPersistentPerformerId>, ISortablePerformer
{
 
#line 3844
/// <summary>
/// Local genre names the last `RemapGenres` could not map. When this is not empty, the next
/// `RemapGenres` remaps these names instead of the names of the current local genres.
/// </summary>
private string[] _unmapped_localgenres = Array.Empty<string>();


#line 3851
/// <summary>
/// Per-profile play totals summed over the performer's works; `OnCompute` rebuilds it from scratch
/// each time.
/// </summary>
internal LibraryProfileLastPlay[] _composerlastplay = Array.Empty<LibraryProfileLastPlay>();

#line 3867
/// <summary>
/// Per-profile play totals summed over every track of every main album; `OnCompute` rebuilds it
/// from scratch each time.
/// </summary>
internal LibraryProfileLastPlay[] _lastplay = Array.Empty<LibraryProfileLastPlay>();

#line 3871
/// <summary>
/// Favorite and ban rows, loaded in `OnCompute` for the performer id together with all source ids.
/// </summary>
internal LibraryProfileFavoriteBanData[] _profilefavoritebandata = Array.Empty<LibraryProfileFavoriteBanData>();





#line 3889
/// <summary>
/// Listen-later rows, loaded in `OnCompute` the same way as the favorite and ban rows.
/// </summary>
internal LibraryProfileListenLaterData[] _profilelistenlaterdata = Array.Empty<LibraryProfileListenLaterData>();





#line 3907
/// <summary>
/// Discovery-strip rows, loaded in `OnCompute` the same way as the favorite and ban rows.
/// </summary>
internal LibraryProfileDiscoveryStripData[] _profilediscoverystripdata = Array.Empty<LibraryProfileDiscoveryStripData>();













#line 3948
/// <summary>
/// For each profile, how many main albums it has marked favorite, as counted in `OnCompute`; empty
/// when no profile has any.
/// </summary>
internal LibraryProfileFavoriteCount[] _favoritecounts = Array.Empty<LibraryProfileFavoriteCount>();






 
#line 3958
/// <summary>
/// The library id. `_Load` keeps the library's id index in step with it, removing the old entry
/// before inserting the new one.
/// </summary>
private long _performerid;










#line 3979
/// <summary>
/// Nullable external id, copied unchanged on each load and exposed as `ZalsabexPerformerId`.
/// </summary>
private long? _roonperformerid;

#line 3981
private long _timestamp;



#line 3987
private PerformerType _type;


#line 3990
/// <summary>
/// Deduplicated through the library. `_sortkey` and `_filterkey` are recomputed only when a load
/// brings a different name.
/// </summary>
private string _name;


#line 3993
private string _lastfirstname;


#line 3996
/// <summary>
/// Either the plain filter key or a localized one written by `GetFilterKey`; `_filterkey_source`
/// records which language-preferences key produced it.
/// </summary>
private string _filterkey;


#line 3999
private string _filterkey_source;


#line 4002
/// <summary>
/// Holds either the default sort key or a localized one written by `GetLocalizedSortKey`;
/// `_sortkey_source` records the language-preferences key that produced it.
/// </summary>
private string _sortkey;


#line 4005
private string _sortkey_source;


#line 4008
/// <summary>
/// Sort key of the last-first name. `GetLocalizedSortKey` can replace it with the localization's
/// own sort key.
/// </summary>
private string _lastfirstsortkey;


#line 4011
/// <summary>
/// Place objects resolved through the library. `OnAlive` retains them and registers this performer
/// with them; `OnDead` undoes both.
/// </summary>
private LibraryPlace _birthplace;


#line 4014
private LibraryPlace _deathplace;


#line 4017
private LibraryCountry _country;


#line 4020
private NullDateValue _birthdate;




#line 4027
private NullDateValue _deathdate;



#line 4033
private YearRangeValue _yearsactive;

#line 4035
/// <summary>
/// Derived in `_Load` from the birth and death dates; empty when there is no birth date.
/// </summary>
private YearRangeValue _yearsalive;







#line 4047
/// <summary>
/// Bit set that backs the identity, export and sort-state booleans; read through `_Flag`.
/// </summary>
private LibraryPerformerFlags _flags;



#line 4053
/// <summary>
/// External ids of the performer. Each one that differs from `_performerid` is also a key in the
/// library's id index pointing to this object.
/// </summary>
private ShortList<long> _sourceids;




#line 4066
/// <summary>
/// Local genres, built in `OnCompute` from the main albums' local genres minus `_removegenres`;
/// `RemapGenres` can also replace the list.
/// </summary>
private ShortList<LibraryGenre> _localgenres;



#line 4072
private ShortList<LibraryGenre> _metagenres;



#line 4078
private ShortList<LibraryGenre> _editgenres;



#line 4084
/// <summary>
/// Merged and ordered union of local, edit and metadata genres, rebuilt at the end of `OnCompute`.
/// </summary>
private ShortList<LibraryGenre> _genres;



#line 4090
/// <summary>
/// Genres subtracted from the local genres gathered from albums.
/// </summary>
private ShortList<LibraryGenre> _removegenres;



#line 4096
/// <summary>
/// Distinct non-null periods of the works, rebuilt in `OnCompute`; cleared when there are no works.
/// </summary>
private CheapSet<LibraryPeriod> _periods;






#line 4108
private bool _isclassicalcomposer;









#line 4126
/// <summary>
/// Sort keys of the also-known-as names, built in the same load that replaces `_alsoknownas`.
/// </summary>
private CheapSet<string> _alsoknownas_sortkeys;


#line 4129
private CheapSet<string> _alsoknownas;








#line 4145
private LocalizedTextLookup _localizedName;







#line 4159
/// <summary>
/// Chosen in `_Load`: the main image if one resolves, else the best of the avatar image ids.
/// </summary>
private Image _avatar;


#line 4162
/// <summary>
/// Number of avatar images plus one when a main image id is present.
/// </summary>
private int? _avatarCount;


#line 4165
private Image _photo;


#line 4168
private int? _photoCount;


#line 4171
private bool _hasLegacyImage;



#line 4177
/// <summary>
/// Null whenever there are no main albums, which is what `IsMainPerformer` tests. It stays unsorted
/// until `MainAlbumsInOrder` sorts it.
/// </summary>
private List<LibraryAlbum> _mainalbums;


#line 4180
/// <summary>
/// Number of main albums that are not hidden, as counted at the last `OnCompute`.
/// </summary>
private int _mainalbums_count_nothidden;


#line 4183
/// <summary>
/// For each album, how many credits of this performer it carries. An entry is removed when its
/// count would drop below one, and the dictionary is set to null once empty.
/// </summary>
private Dictionary<LibraryAlbum, int> _appearancealbums;


#line 4186
private CheapSet<LibraryWork> _works;


#line 4189
/// <summary>
/// Credit counters kept by `AddCredit` and `RemoveCredit`; conductor credits add to both this
/// counter and `_conductorcreditcount`.
/// </summary>
private int _performercreditcount;


#line 4192
private int _productioncreditcount;


#line 4195
private int _conductorcreditcount;








#line 4211
private CheapSet<LibraryTag> _performer_tags;


#line 4214
private CheapSet<LibraryTag> _composer_tags;



#line 4220
/// <summary>
/// Relations that come from this performer's own data: groups it is a member of, ensembles it
/// founded and ones it conducted. The loads rebuild them from ids.
/// </summary>
private CheapSet<LibraryPerformer> _memberof;


#line 4223
private CheapSet<LibraryPerformer> _founded;


#line 4226
private CheapSet<LibraryPerformer> _conducted;


#line 4229
/// <summary>
/// Back-links added by other performers' `OnAlive` when those performers list this one in their own
/// `_memberof`, `_founded` or `_conducted` sets.
/// </summary>
private CheapSet<LibraryPerformer> _members;


#line 4232
private CheapSet<LibraryPerformer> _founders;


#line 4235
private CheapSet<LibraryPerformer> _conductors;











#line 4251
/// <summary>
/// Whether this performer is currently registered in the library settings' performer set;
/// `OnCompute` reconciles it.
/// </summary>
private MembershipFlag _in_library_settings_performer;


#line 4254
/// <summary>
/// Settings sequence number from the last load; `OnCompute` compares it with the library settings'
/// current one.
/// </summary>
private int _library_settings_performer_seq;

#line 4256
/// <summary>
/// Scores copied unchanged from the loaded data and exposed as nullable values.
/// </summary>
private double? _performer_popularity;

#line 4258
private double? _composer_popularity;

#line 4260
private double? _classicalness;

#line 4262
private double? _composerness;

#line 4264
private double? _conductorness;

#line 4266
private double? _ensembleness;

#line 4268
private double? _producerness;

#line 4270
private double? _albumartistness;

#line 4272
private double? _performerness;






 
#line 4282
/// <summary>
/// Read once when the type initializes, so every open-ended life span is measured to that year for
/// as long as the process runs.
/// </summary>
private static readonly int __currentyear = DateTime.Now.Year;


#line 4285
/// <summary>
/// Shared by all performers and read only on the first construction. While it is still null,
/// `GetValueOrDefault` makes the main-album methods act as if it were false.
/// </summary>
private static bool? __bit_no_various_artists_albums_value;



 
#line 4291
/// <summary>
/// Reads the shared feature flag once, marks the new performer dirty for Load, and then fills its
/// fields through `_Load`.
/// </summary>
public LibraryPerformer(LibraryMutationEnv env, PerformerLiteData performer)
{

#line 4294
if(__bit_no_various_artists_albums_value is null)
{
  
#line 4297
// The bit value defaults to true when it has no setting.
__bit_no_various_artists_albums_value = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.no_main_albums_for_various_artists").GetBool(true);

}





#line 4301
// The performer is marked dirty before its fields are filled.
env.Dirty(this, true, DirtyFlag.Load);
_Load(env, performer);
}



#line 4308
/// <summary>
/// `MemberwiseClone` shares reference-type fields. The two collections that are changed in place
/// are copied, so changes to the copy's main-album list or appearance counts do not show in the
/// original.
/// </summary>
protected override LibraryPerformer Copy()
{
  
#line 4310
LibraryPerformer result = (LibraryPerformer)MemberwiseClone();
if(_mainalbums is not null)
{
  
#line 4312
result._mainalbums = new List<LibraryAlbum>(_mainalbums);

}
if(_appearancealbums is not null)
{
  
#line 4315
result._appearancealbums = new Dictionary<LibraryAlbum, int>(_appearancealbums);

}

#line 4318
return result;
}




#line 4324
/// <summary>
/// Marks the performer for Load processing without changing any field.
/// </summary>
public override void Dirty(LibraryMutationEnv env)
{
  
#line 4326
env.Dirty(this, false, DirtyFlag.Load);
}




#line 4333
/// <summary>
/// Reloads an existing performer: the write barrier comes first, then the dirty mark, then the
/// field update.
/// </summary>
public void Load(LibraryMutationEnv env, PerformerLiteData performer)
{




#line 4337
WriteBarrier(false);
env.Dirty(this, false, DirtyFlag.Load);
_Load(env, performer);
}




#line 4345
/// <summary>
/// Copies the loaded data into fields. When the performer has references, `OnDead` runs before the
/// fields change and `OnAlive` after, so back-links and retains are removed against the old values
/// and added against the new ones.
/// </summary>
void _Load(LibraryMutationEnv env, PerformerLiteData performer)
{

#line 4347
// An id change moves the index entry. The old id is removed before the new one is inserted, so the
// index never holds both.
if(performer.PerformerId != _performerid)
{
  
#line 4349
env.Library.RemovePerformerById(_performerid);


#line 4352
_performerid = performer.PerformerId;
env.Library.InsertPerformerById(_performerid, this);

}


#line 4357
_roonperformerid = performer.ZalsabexPerformerId;





#line 4366
// Unregisters the old source ids. The one equal to the primary id is skipped, because removing it
// would drop the entry just inserted for `_performerid`.
foreach(long sourceid in _sourceids)
{
  
#line 4368
if(sourceid != _performerid)
{
  
#line 4370
env.Library.RemovePerformerById(sourceid);

}
}


#line 4377
// The new source ids are indexed as well; again the one that equals the primary id is skipped
// because it is already registered.
_sourceids = new ShortList<long>(performer.SourcePerformerIds);

#line 4379
foreach(long sourceid in _sourceids)
{
  
#line 4381
if(sourceid != _performerid)
{
  
#line 4383
env.Library.InsertPerformerById(sourceid, this);

}
}








#line 4396
// This must come before any place, genre or relation field changes below; otherwise `OnDead` would
// release objects this performer never retained.
if(HasReferences)
{
  
#line 4398
OnDead(env);

}


#line 4402
string name = performer.Name;
_localizedName = performer.LocalizedName;













#line 4431
// Sort and filter keys are recomputed only on a real name change. This also overwrites any
// localized keys cached by `GetLocalizedSortKey` or `GetFilterKey`.
if(_name != name)
{
  
#line 4433
_name = env.Library.Dedupe(name);
_sortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(_name, false));
_filterkey = env.Library.Dedupe(KeyNameHelper.DefaultFilterKey(_name, literal: true));

}


#line 4438
_timestamp = performer.Timestamp;


#line 4441
// Each boolean from the data sets or clears exactly one flag bit, so a reload can turn a flag off
// as well as on.
if(performer.IsUnknownComposer)
{
  
#line 4443
_flags |= LibraryPerformerFlags.IsUnknownComposer;

}
else
{
  
#line 4447
_flags &= ~LibraryPerformerFlags.IsUnknownComposer;

}


#line 4451
if(performer.IsVariousArtists)
{
  
#line 4453
_flags |= LibraryPerformerFlags.IsVariousArtists;

}
else
{
  
#line 4457
_flags &= ~LibraryPerformerFlags.IsVariousArtists;

}





#line 4464
if(performer.IsSoundtrack)
{
  
#line 4466
_flags |= LibraryPerformerFlags.IsSoundtrack;

}
else
{
  
#line 4470
_flags &= ~LibraryPerformerFlags.IsSoundtrack;

}


#line 4474
if(performer.IsNameOnly)
{
  
#line 4476
_flags |= LibraryPerformerFlags.IsNameOnly;

}
else
{
  
#line 4480
_flags &= ~LibraryPerformerFlags.IsNameOnly;

}


#line 4484
// The last-first name and its sort key are refreshed together; an unchanged name keeps the cached
// key.
if(_lastfirstname != performer.LastFirstName)
{
  
#line 4486
_lastfirstname = env.Library.Dedupe(performer.LastFirstName);
_lastfirstsortkey = env.Library.Dedupe(KeyNameHelper.DefaultSortKey(performer.LastFirstName, false));

}




#line 4492
// A performer counts as identified when it has at least one source id.
if(_sourceids.Count != 0)
{
  
#line 4494
_flags |= LibraryPerformerFlags.IsIdentified;

}
else
{
  
#line 4498
_flags &= ~LibraryPerformerFlags.IsIdentified;

}


#line 4501
_yearsactive = performer.YearsActive;


#line 4504
_birthdate = performer.BirthDate;
_deathdate = performer.DeathDate;
_type = performer.Type;



#line 4510
_birthplace = env.Library.GetPlace(performer.BirthPlace);
_deathplace = env.Library.GetPlace(performer.DeathPlace);
_country = env.Library.GetCountry(performer.Country);
_isclassicalcomposer = performer.IsClassicalComposer;




#line 4517
// With no aliases, the existing sets are emptied rather than replaced.
if(performer.AlsoKnownAs.Length != 0)
{
  
#line 4519
_alsoknownas_sortkeys = new CheapSet<string>(performer.AlsoKnownAs.Select(x => KeyNameHelper.DefaultSortKey(x, false)));
_alsoknownas = new CheapSet<string>(performer.AlsoKnownAs);

}
else
{
  
#line 4523
_alsoknownas_sortkeys.Clear();
_alsoknownas.Clear();

}






#line 4530
// The outgoing relations are emptied and rebuilt from the data's ids. Their back-links were
// already removed by `OnDead` above when the performer had references.
_memberof.Clear();
_founded.Clear();
_conducted.Clear();



#line 4536
_metagenres = LibraryUtils.CopyGenreList(env, performer.MetadataGenres);
_editgenres = LibraryUtils.CopyGenreList(env, performer.EditGenres);
_removegenres = LibraryUtils.CopyGenreList(env, performer.RemoveGenres);


#line 4539
foreach(long id in performer.MemberOf)
{
  
#line 4541
// Each id resolves to a library performer, and that performer gets its back-link when this one's
// `OnAlive` runs.
_memberof.Add(env.Library.GetPerformerById(id, true, false));

}

#line 4544
foreach(long id in performer.Founded)
{
  
#line 4546
_founded.Add(env.Library.GetPerformerById(id, true, false));

}

#line 4549
foreach(long id in performer.Conducted)
{
  
#line 4551
_conducted.Add(env.Library.GetPerformerById(id, true, false));

}








#line 4561
// The avatar is resolved from scratch: the main image wins, and the avatar ids are tried only if
// it did not resolve and the data does not ask to clear the base image.
_avatar = null;
if(performer.MainImageId.HasValue)
{
  
#line 4563
env.Library.Images.TryGetImage(performer.MainImageId.Value, out _avatar);

}

#line 4566
if(_avatar is null && !performer.ClearBaseMainImageId)
{
  
#line 4568
env.Library.Images.TryGetBestImage(performer.AvatarImageIds, out _avatar);

}


#line 4571
// A main image counts as one extra: an `AvatarCount` of 3 with a main image gives 4, and a null
// count without one gives 0.
_avatarCount = performer.AvatarCount.GetValueOrDefault() + (performer.MainImageId.HasValue ? 1 : 0);






#line 4577
// The photo follows the same rules as the avatar, using the photo image ids.
_photo = null;
if(performer.MainImageId.HasValue)
{
  
#line 4579
env.Library.Images.TryGetImage(performer.MainImageId.Value, out _photo);

}

#line 4582
if(_photo is null && !performer.ClearBaseMainImageId)
{
  
#line 4584
env.Library.Images.TryGetBestImage(performer.PhotoImageIds, out _photo);

}


#line 4587
_photoCount = performer.PhotoCount.GetValueOrDefault() + (performer.MainImageId.HasValue ? 1 : 0);


#line 4590
// A main image id alone is enough to report a legacy image.
_hasLegacyImage = performer.HasLegacyImage || performer.MainImageId.HasValue;







#line 4598
// Life-span rule. Without a birth date the range is empty. If the performer is still alive, the
// span counts the current year: a birth year 30 years before `__currentyear` gives a length of 31.
// Otherwise the length is death year minus birth year.
if(!_birthdate.HasValue)
{
  
#line 4600
_yearsalive = YearRangeValue.Empty;

}
else if(!_deathdate.HasValue)
{
  
#line 4603
_yearsalive = new YearRangeValue(_birthdate.Year, __currentyear + 1 - _birthdate.Year);

}
else
{
  
#line 4606
_yearsalive = new YearRangeValue(_birthdate.Year, _deathdate.Year - _birthdate.Year);

}




#line 4612
_library_settings_performer_seq = performer.PerformerSettingsSeq;


#line 4615
_performer_popularity = performer.PerformerPopularity;


#line 4618
_composer_popularity = performer.ComposerPopularity;


#line 4621
_classicalness = performer.Classicalness;


#line 4624
_composerness = performer.Composerness;


#line 4627
_conductorness = performer.Conductorness;


#line 4630
_ensembleness = performer.Ensembleness;


#line 4633
_producerness = performer.Producerness;


#line 4636
_albumartistness = performer.AlbumArtistness;


#line 4639
_performerness = performer.Performerness;






#line 4646
// Re-adds back-links and retains against the freshly loaded values; this pairs with the `OnDead`
// call above.
if(HasReferences)
{
  
#line 4648
OnAlive(env);

}
}



#line 4656
public void UpdatePerformerMappings(LibraryMutationEnv env)
{
}




#line 4665
/// <summary>
/// Maps local genre names again and swaps the new list in only if it differs. When the list
/// changes, the performer is marked for discrete query processing and wrapped in `OnDead` and
/// `OnAlive`.
/// </summary>
internal void RemapGenres(LibraryMutationEnv env)
{








#line 4676
// Retries the names left unmapped last time when there are any; otherwise it uses the names of the
// current local genres.
string[] local_genres_to_remap = _unmapped_localgenres is { Length: > 0 } ? _unmapped_localgenres : _localgenres.Select(x => x.Name).ToArray();


#line 4679
ShortList<LibraryGenre> oldlist = _localgenres;
ShortList<LibraryGenre> newlist = LibraryUtils.CopyAndRemapGenreList(env, local_genres_to_remap, out string[] unmappedlocalgenres);


#line 4682
// Lists are compared element by element by reference, so the same genres in a new order also count
// as a change.
bool changed = false;
if(oldlist.Count == newlist.Count)
{
  
#line 4684
var old = oldlist.ToList();
var new_ = newlist.ToList();
for(int i = 0;i < old.Count;i++)
{
  
#line 4686
if(!ReferenceEquals(old[i], new_[i]))
{
  
#line 4688
changed = true;
break;

}
}
}
else
{
  
#line 4692
changed = true;

}


#line 4695
if(changed)
{
  
#line 4697
env.Dirty(this, false, DirtyFlag.Query_Discrete);


#line 4700
// The bracketing keeps dead and alive work matched with the genre list each one sees.
if(HasReferences)
{
  
#line 4702
OnDead(env);

}


#line 4705
_localgenres = newlist;
_unmapped_localgenres = unmappedlocalgenres;


#line 4708
if(HasReferences)
{
  
#line 4710
OnAlive(env);

}

}
}




#line 4720
/// <summary>
/// Links this performer into the objects it points to: it retains and registers with country and
/// places, retains and associates its metadata and edit genres, adds back-links on related
/// performers, and marks its tags dirty. `OnDead` must undo exactly this.
/// </summary>
public override void OnAlive(LibraryMutationEnv env)
{



#line 4732
if(!(_country is null))
{
  
#line 4734
env.Retain(_country);

}
 
#line 4736
if(!(_birthplace is null))
{
  
#line 4738
env.Retain(_birthplace);
_birthplace.AddBirthPerformer(this);

}


#line 4743
if(!(_deathplace is null))
{
  
#line 4745
env.Retain(_deathplace);
_deathplace.AddDeathPerformer(this);

}


#line 4750
// Only the metadata and edit genres are associated here; the local genres are not registered with
// genre objects in this method.
foreach(var genre in _metagenres)
{
  
#line 4752
env.Dirty(genre, false, DirtyFlag.Load);
env.Retain(genre);
genre.AddPerformer(this, GenreAssociationType.Metadata);

}

#line 4756
foreach(var genre in _editgenres)
{
  
#line 4758
env.Dirty(genre, false, DirtyFlag.Load);
env.Retain(genre);
genre.AddPerformer(this, GenreAssociationType.Edit);

}









#line 4770
// Each related performer records this one in its members, founders or conductors set.
foreach(LibraryPerformer performer in _memberof)
{
  
#line 4772
performer.AddMember(this);

}

#line 4775
foreach(LibraryPerformer performer in _founded)
{
  
#line 4777
performer.AddFounder(this);

}

#line 4780
foreach(LibraryPerformer performer in _conducted)
{
  
#line 4782
performer.AddConductor(this);

}





#line 4789
foreach(var tag in _performer_tags)
{
  
#line 4791
env.Dirty(tag, false, DirtyFlag.Load);

}

#line 4794
foreach(var tag in _composer_tags)
{
  
#line 4796
env.Dirty(tag, false, DirtyFlag.Load);

}
}




#line 4804
/// <summary>
/// Mirror of `OnAlive`: releases and unregisters everything `OnAlive` set up. Callers change the
/// fields only between the two calls, so both read the same values.
/// </summary>
public override void OnDead(LibraryMutationEnv env)
{



#line 4816
if(!(_country is null))
{
  
#line 4818
env.Release(_country);

}
 
#line 4820
if(!(_birthplace is null))
{
  
#line 4822
env.Release(_birthplace);
_birthplace.RemoveBirthPerformer(this);

}


#line 4827
if(!(_deathplace is null))
{
  
#line 4829
env.Release(_deathplace);
_deathplace.RemoveDeathPerformer(this);

}


#line 4834
foreach(var genre in _metagenres)
{
  
#line 4836
env.Release(genre);

#line 4838
// The genre is marked for Compute here, while `OnAlive` marks it for Load.
env.Dirty(genre, false, DirtyFlag.Compute);


#line 4841
genre.RemovePerformer(this, GenreAssociationType.Metadata);

}

#line 4844
foreach(var genre in _editgenres)
{
  
#line 4846
env.Release(genre);

#line 4848
env.Dirty(genre, false, DirtyFlag.Compute);


#line 4851
genre.RemovePerformer(this, GenreAssociationType.Edit);

}









#line 4863
foreach(LibraryPerformer performer in _memberof)
{
  
#line 4865
performer.RemoveMember(this);

}

#line 4868
foreach(LibraryPerformer performer in _founded)
{
  
#line 4870
performer.RemoveFounder(this);

}

#line 4873
foreach(LibraryPerformer performer in _conducted)
{
  
#line 4875
performer.RemoveConductor(this);

}





#line 4882
foreach(var tag in _performer_tags)
{
  
#line 4884
env.Dirty(tag, false, DirtyFlag.Load);

}

#line 4887
foreach(var tag in _composer_tags)
{
  
#line 4889
env.Dirty(tag, false, DirtyFlag.Load);

}
}




#line 4897
/// <summary>
/// Rebuilds derived state from the current main albums, works and library data. It changes fields,
/// so the write barrier comes first.
/// </summary>
public override void OnCompute(LibraryMutationEnv env)
{
  
#line 4899
WriteBarrier(false);





#line 4903
// The performer belongs in the settings set only while it has references and its settings sequence
// differs from the library's. `Reconcile` reports `Join` or `Leave` only on a change, so calling
// this repeatedly does not add the performer twice.
bool value = HasReferences && _library_settings_performer_seq != env.Library.Settings.PerformerSettingsSeq;
switch(MembershipFlag.Reconcile(ref _in_library_settings_performer, value))
{
  
#line 4906
case MembershipChange.Join:
{
  
#line 4908
env.Library.Settings.AddPerformer(this);
break;

}
  
#line 4911
case MembershipChange.Leave:
{
  
#line 4913
env.Library.Settings.RemovePerformer(this);
break;

}
}





#line 4921
// The cached visible count behind `MainPerformerAlbumCount`; null main albums give 0.
if(_mainalbums is null)
{
  
#line 4923
_mainalbums_count_nothidden = 0;

}
else
{
  
#line 4927
_mainalbums_count_nothidden = _mainalbums.Count((x) => !x.IsHidden);

}

#line 4930
// Frees unused list capacity once the list has stopped growing.
if(_mainalbums is not null && _mainalbums.Capacity > _mainalbums.Count)
{
  
#line 4932
_mainalbums.TrimExcess();

}






#line 4939
// `AggregateSum` merges per-profile rows, so the result holds one summed row per profile across
// all tracks.
_lastplay = Array.Empty<LibraryProfileLastPlay>();


#line 4942
if(!(_mainalbums is null))
{
  
#line 4944
foreach(LibraryAlbum album in _mainalbums)
{
  
#line 4946
foreach(LibraryTrack track in album.Tracks)
{
  
#line 4948
_lastplay = LibraryUtils.AggregateSum(_lastplay, track._lastplay);

}
}
}









#line 4963
_composerlastplay = Array.Empty<LibraryProfileLastPlay>();


#line 4966
if(_works.HasAtLeastOne)
{
  
#line 4968
foreach(LibraryWork work in _works)
{
  
#line 4970
_composerlastplay = LibraryUtils.AggregateSum(_composerlastplay, work._lastplay);

}
}





#line 4981
// All three per-profile row sets are looked up by the primary id together with the source ids.
_profilefavoritebandata = env.Library.LoadProfileFavoriteBanData(_performerid, _sourceids);






#line 4989
_profilelistenlaterdata = env.Library.LoadProfileListenLaterData(_performerid, _sourceids);






#line 4997
_profilediscoverystripdata = env.Library.LoadProfileDiscoveryStripData(_performerid, _sourceids);









#line 5011
// Cleared first, then set if any main album supports export, so a flag from an earlier compute
// never lingers.
_flags &= ~LibraryPerformerFlags.IsExportSupported;







#line 5018
var localgenres = new HashSet<LibraryGenre>();





#line 5022
_favoritecounts = Array.Empty<LibraryProfileFavoriteCount>();


#line 5025
if(!(_mainalbums is null))
{
  
#line 5027
// Counts, for each profile, the main albums it has favorited; `_Inc` adds one per favorite row.
var profiles = new Dictionary<Guid, int>();

#line 5029
foreach(LibraryAlbum album in _mainalbums)
{
  
#line 5031
if(album.IsExportSupported)
{
  
#line 5033
_flags |= LibraryPerformerFlags.IsExportSupported;

}



#line 5040
foreach(LibraryProfileFavoriteBanData data in album._profilefavoritebandata)
{
  
#line 5042
if(data.IsFavorite)
{
  
#line 5044
_Inc(profiles, data.ProfileId);

}
}




#line 5060
localgenres.AddAll(album.LocalGenres);

}


#line 5063
// The array follows the dictionary's enumeration order, so no profile order is promised.
if(profiles.Count != 0)
{
  
#line 5065
_favoritecounts = new LibraryProfileFavoriteCount[profiles.Count];

int i = 0;
foreach(KeyValuePair<Guid, int> pair in profiles)
{
  
#line 5068
_favoritecounts[i++] = new LibraryProfileFavoriteCount() { ProfileId = pair.Key, FavoriteCount = pair.Value };

}
}
}




#line 5076
// With no album genres the list becomes default, and `_removegenres` is applied only when there is
// something to remove from.
if(localgenres.Count > 0)
{
  
#line 5078
localgenres.RemoveAll(_removegenres);
_localgenres = new ShortList<LibraryGenre>(localgenres);

}
else
{
  
#line 5082
_localgenres = default;

}


#line 5085
// Set by the first work that supports export; the loop stops there.
_flags &= ~LibraryPerformerFlags.IsComposerExportSupported;






#line 5092
if(_works.HasAtLeastOne)
{
  
#line 5094
foreach(LibraryWork work in _works)
{
  
#line 5096
if(work.IsExportSupported)
{
  
#line 5098
_flags |= LibraryPerformerFlags.IsComposerExportSupported;
break;

}
}







#line 5105
_periods.Replace(_works.Select((x) => x.Period).Where((x) => x != null).Distinct());
}
else
{
  
#line 5109
_periods.Clear();

}


#line 5112
// The `SortedSet` drops genres that appear in more than one of the three lists and orders the
// result by the genres' own comparison.
SortedSet<LibraryGenre> hs = new SortedSet<LibraryGenre>();


#line 5115
foreach(var genre in _localgenres)
{
  
#line 5117
hs.Add(genre);

}

#line 5119
foreach(var genre in _editgenres)
{
  
#line 5121
hs.Add(genre);

}

#line 5123
foreach(var genre in _metagenres)
{
  
#line 5125
hs.Add(genre);

}

#line 5127
_genres = new ShortList<LibraryGenre>(hs);

}



#line 5132
/// <summary>
/// Albums are compared only when their track counts match, so the track count serves as the bucket
/// key.
/// </summary>
int _GetDuplicateKey(LibraryAlbum album)
{
  
#line 5134
return album.Tracks.Count;

}




#line 5143
/// <summary>
/// Marks main albums that duplicate a better album of this performer. Albums are bucketed by track
/// count, and within a bucket a higher-quality album claims another with the same sort key and the
/// same media and track numbers.
/// </summary>
internal void FindDuplicates(LibraryMutationEnv env)
{
  
#line 5145
if(_mainalbums is null)
{
  
#line 5147
return;

}







#line 5158
var candidates = new Dictionary<int, List<LibraryAlbum>>();

#line 5160
var need_to_scan = false;
foreach(LibraryAlbum album in _mainalbums)
{
  
#line 5162
// An album without references is cleared and left out of every bucket.
if(!album.HasReferences)
{
  
#line 5164
album.SetIsDuplicateOf(env, null);
continue;

}


#line 5168
// A duplicate link to an album that lost its references is dropped before the album is compared
// again.
if(album.DuplicateOf is not null && !album.DuplicateOf.HasReferences)
{
  
#line 5170
album.SetIsDuplicateOf(env, null);

}


#line 5173
// A second album landing in an existing bucket is the only thing that makes a scan needed.
int key = _GetDuplicateKey(album);

#line 5175
if(!candidates.TryGetValue(key, out var list))
{
  
#line 5177
candidates[key] = list = new List<LibraryAlbum>();

}
else
{
  
#line 5180
need_to_scan = true;

}

#line 5182
list.Add(album);

#line 5184
// Quality is computed while bucketing, because the comparisons below read it.
album.ComputeQuality();

}


#line 5187
// With no shared bucket nothing can be a duplicate, so every main album's mark is cleared.
if(need_to_scan == false)
{
  
#line 5189
foreach(LibraryAlbum album in _mainalbums)
{
  
#line 5191
album.SetIsDuplicateOf(env, null);

}

#line 5193
return;

}


#line 5196
var dupes = new HashSet<LibraryAlbum>();
foreach(var bucket in candidates.Values)
{
  
#line 5198
var handleclones = new HashSet<LibraryAlbum>(bucket);


#line 5201
// Candidate mains are tried from best quality down, each against every other album in its bucket.
// On a quality tie the larger `AlbumId` wins: with ids 5 and 9, main 5 skips clone 9, then main 9
// claims 5.
foreach(var main in bucket.OrderByDescending((x) => x.Quality))
{
  
#line 5203
foreach(var clone in bucket)
{
  
#line 5205
if((object)main != clone)
{
  
#line 5207
var a = main.Quality;
var b = clone.Quality;
if(a < b)
{
  
#line 5209
continue;

}

if(a == b && main.AlbumId.CompareTo(clone.AlbumId) < 0)
{
  
#line 5212
continue;

}

// An album already claimed by a better main is not reassigned.
if(dupes.Contains(clone))
{
  
#line 5215
continue;

}


#line 5218
// The default localization sort keys must match exactly before any tracks are compared.
var sortkey_a = main.GetLocalizedSortKey(LibraryUtils.DefaultLocalizationSortEnv);
var sortkey_b = clone.GetLocalizedSortKey(LibraryUtils.DefaultLocalizationSortEnv);
if(sortkey_a == sortkey_b)
{
  
#line 5220
// Tracks are compared pairwise in order, and both the media number and the track number must match
// at every position.
var atracks = main.TracksInOrder.ToArray();
var btracks = clone.TracksInOrder.ToArray();
if(atracks.Length == btracks.Length)
{
  
#line 5222
var dupe = true;
for(int i = 0;i < atracks.Length;i++)
{
  
#line 5224
var at = atracks[i];
var bt = btracks[i];
if(at.MediaNumber != bt.MediaNumber || at.TrackNumber != bt.TrackNumber)
{
  
#line 5226
dupe = false;
break;

}

}

if(dupe)
{
  
#line 5231
// Claimed albums are taken out of handleclones. The albums left there in any bucket get their
// marks cleared below.
dupes.Add(clone);
handleclones.Remove(clone);
// The clone now points to the main that claimed it.
clone.SetIsDuplicateOf(env, main);

}
}
}
}
}
}


#line 5241
foreach(var clone in handleclones)
{
  
#line 5243
clone.SetIsDuplicateOf(env, null);

}
}
}


#line 5248
internal CheapSet<string> AlsoKnownAsSortKeys
{
  
#line 5250
get
{
  
#line 5252
return _alsoknownas_sortkeys;

}
}


#line 5255
internal CheapSet<string> AlsoKnownAs
{
  
#line 5257
get
{
  
#line 5259
return _alsoknownas;

}
}




#line 5266
/// <summary>
/// Performers order by their library id only.
/// </summary>
public int CompareTo(LibraryPerformer other)
{
  
#line 5268
return PerformerId.CompareTo(other.PerformerId);

}


#line 5271
/// <summary>
/// A missing profile reads as 0 from `TryGetValue`, so its first favorite stores 1.
/// </summary>
void _Inc(Dictionary<Guid, int> profiles, Guid profileid)
{
  
#line 5273
int count;
profiles.TryGetValue(profileid, out count);
profiles[profileid] = count + 1;

}




#line 5282
/// <summary>
/// Called by another performer's `OnAlive`. The matching Remove methods are called by that
/// performer's `OnDead`.
/// </summary>
public void AddFounder(LibraryPerformer performer)
{
  
#line 5284
WriteBarrier(false);
_founders.Add(performer);

}




#line 5289
public void AddMember (LibraryPerformer performer)
{
  
#line 5291
WriteBarrier(false);
_members.Add(performer);

}




#line 5296
public void AddConductor (LibraryPerformer performer)
{
  
#line 5298
WriteBarrier(false);
_conductors.Add(performer);

}




#line 5303
public void RemoveFounder (LibraryPerformer performer)
{
  
#line 5305
WriteBarrier(false);
_founders.Remove(performer);

}




#line 5310
public void RemoveMember (LibraryPerformer performer)
{
  
#line 5312
WriteBarrier(false);
_members.Remove(performer);

}




#line 5317
public void RemoveConductor (LibraryPerformer performer)
{
  
#line 5319
WriteBarrier(false);
_conductors.Remove(performer);

}




#line 5324
/// <summary>
/// Called as albums name this performer their main artist. Various-artists performers are skipped
/// while the shared flag is true, and each addition marks the list unsorted.
/// </summary>
public void AddMainAlbum(LibraryAlbum album)
{
  
#line 5326
if(__bit_no_various_artists_albums_value.GetValueOrDefault() && IsVariousArtists)
{
  
#line 5328
return;

}
 
#line 5330
WriteBarrier(false);


#line 5333
if(_mainalbums is null)
{
  
#line 5335
_mainalbums = new List<LibraryAlbum>();

}


#line 5338
_mainalbums.Add(album);


#line 5341
_flags &= ~LibraryPerformerFlags.MainAlbumsAreSorted;

}




#line 5346
/// <summary>
/// Removing the last album sets the list back to null, which turns `IsMainPerformer` off.
/// </summary>
public void RemoveMainAlbum(LibraryAlbum album)
{
  
#line 5348
if(__bit_no_various_artists_albums_value.GetValueOrDefault() && IsVariousArtists)
{
  
#line 5350
return;

}

#line 5352
WriteBarrier(false);


#line 5355
if(!_mainalbums.Remove(album))
{
  
#line 5357
Eldelin.Debug.WriteInfo("REMOVIN MAIN ALBUM NOT HAPPNIN " + album);

}
 
#line 5359
if(_mainalbums.Count == 0)
{
  
#line 5361
_mainalbums = null;

}
}




#line 5366
/// <summary>
/// Counts one credit of the album in the appearance map and in the matching counter. A conductor
/// credit also counts as a performer credit, composer and arranger credits change no counter, and
/// any other type throws.
/// </summary>
public void AddCredit(LibraryCredit credit, LibraryAlbum album)
{
  
#line 5368
WriteBarrier(false);

#line 5370
if(album is not null)
{
  
#line 5372
if(_appearancealbums is null)
{
  
#line 5374
_appearancealbums = new Dictionary<LibraryAlbum, int>();

}

#line 5377
int count;
_appearancealbums.TryGetValue(album, out count);
_appearancealbums[album] = count + 1;

}


#line 5381
switch(credit.Type)
{
  
#line 5383
case CreditType.Conductor:
{
  
#line 5385
_conductorcreditcount++;
_performercreditcount++;
break;

}
  
#line 5393
case CreditType.Ensemble:
{
  
#line 5395
_performercreditcount++;
break;

}
  
#line 5398
case CreditType.Performer:
{
  
#line 5400
_performercreditcount++;
break;

}
  
#line 5403
case CreditType.MainPerformer:
{
  
#line 5405
_performercreditcount++;
break;

}
  
#line 5408
case CreditType.Production:
{
  
#line 5410
_productioncreditcount++;
break;

}
  
#line 5413
case CreditType.Composer:
{
  
#line 5417
break;

}
  
#line 5420
case CreditType.Arranger:
{
  
#line 5424
break;

}
default:
{
  
#line 5428
throw new InvalidOperationException();

}
}
}




#line 5433
/// <summary>
/// Undoes `AddCredit`. An album whose count is 1 or lower is removed outright, and the credit
/// counters are decremented with the same type rules and the same throw on unknown types.
/// </summary>
public void RemoveCredit(LibraryCredit credit, LibraryAlbum album)
{
  
#line 5435
WriteBarrier(false);

#line 5437
int count;
if(album is not null &&
 _appearancealbums is not null && 
  
#line 5439
_appearancealbums.TryGetValue(album, out count))
{
  
#line 5441
if(count <= 1)
{
  
#line 5443
_appearancealbums.Remove(album);

#line 5445
if(_appearancealbums.Count == 0)
{
  
#line 5447
_appearancealbums = null;

}
}
else
{
  
#line 5451
_appearancealbums[album] = count - 1;

}
}

#line 5454
switch(credit.Type)
{
  
#line 5456
case CreditType.Conductor:
{
  
#line 5458
_conductorcreditcount--;
_performercreditcount--;
break;

}
  
#line 5466
case CreditType.Ensemble:
{
  
#line 5468
_performercreditcount--;
break;

}
  
#line 5471
case CreditType.Performer:
{
  
#line 5473
_performercreditcount--;
break;

}
  
#line 5476
case CreditType.MainPerformer:
{
  
#line 5478
_performercreditcount--;
break;

}
  
#line 5481
case CreditType.Production:
{
  
#line 5483
_productioncreditcount--;
break;

}
  
#line 5486
case CreditType.Composer:
{
  
#line 5490
break;

}
  
#line 5493
case CreditType.Arranger:
{
  
#line 5497
break;

}
default:
{
  
#line 5501
throw new InvalidOperationException();

}
}
}




#line 5507
/// <summary>
/// Sorts the main albums once with their own comparison and keeps the sorted state until the next
/// `AddMainAlbum`. It returns the live list, not a copy.
/// </summary>
public IList<LibraryAlbum> MainAlbumsInOrder
{
  
#line 5509
get
{
  
#line 5511
if(_mainalbums is null)
{
  
#line 5513
return Array.Empty<LibraryAlbum>();

}

#line 5515
if(!_Flag(LibraryPerformerFlags.MainAlbumsAreSorted))
{
  
#line 5517
WriteBarrier(false);

#line 5519
_mainalbums.Sort();

#line 5521
_flags |= LibraryPerformerFlags.MainAlbumsAreSorted;

}

#line 5523
return _mainalbums;

}
}




#line 5530
internal void AddWork(LibraryWork work)
{
  
#line 5532
WriteBarrier(false);


#line 5535
_works.Add(work);

}


#line 5538
internal void RemoveWork (LibraryWork work)
{
  
#line 5540
WriteBarrier(false);
_works.Remove(work);

}


#line 5543
bool _Flag(LibraryPerformerFlags flag)
{
  
#line 5545
return (_flags & flag) != 0;

}


#line 5548
/// <summary>
/// Null when there is no last-first name, instead of falling back to the plain sort key the way
/// `LastFirstSortKey` does.
/// </summary>
public string LastFirstSortKeyInternal
{
  
#line 5550
get { return _lastfirstname is null ? null : LastFirstSortKey; }
}




#line 5557
public long PerformerId
{
  
#line 5559
get
{
  
#line 5562
return _performerid;

}
}


#line 5565
public long? ZalsabexPerformerId
{
  
#line 5567
get
{
  
#line 5569
return Read(self => self._roonperformerid);

}
}


#line 5572
public long Timestamp
{
  
#line 5574
get
{
  
#line 5577
return _timestamp;

}
}




#line 5584
public string Name
{
  
#line 5586
get
{
  
#line 5588
return _name;

}
}


#line 5591
public string FilterKey
{
  
#line 5593
get
{
  
#line 5595
return _filterkey;

}
}


#line 5598
/// <summary>
/// Computed from the name on first read if no key is cached yet.
/// </summary>
public string SortKey
{
  
#line 5600
get
{
  
#line 5602
return _sortkey ?? (_sortkey = KeyNameHelper.DefaultSortKey(_name, false));

}
}


#line 5605
public string LastFirstName
{
  
#line 5607
get
{
  
#line 5609
return _lastfirstname;

}
}


#line 5612
public string LastFirstSortKey
{
  
#line 5614
get
{
  
#line 5616
// With no last-first name this reuses `SortKey`; otherwise it builds and caches the key from the
// last-first name.
return _lastfirstsortkey ?? (_lastfirstname is null ? (_lastfirstsortkey = SortKey) : (_lastfirstsortkey = KeyNameHelper.DefaultSortKey(_lastfirstname, false)));

}
}


#line 5619
public LocalizedTextLookup LocalizedName
{
  
#line 5621
get
{
  
#line 5623
return _localizedName;

}
}




#line 5630
public int MainPerformerAlbumCount
{
  
#line 5632
get
{
  
#line 5634
return _mainalbums_count_nothidden;

}
}


#line 5637
public int MainPerformerAlbumCountIncludingHidden
{
  
#line 5639
get
{
  
#line 5641
return _mainalbums is null ? 0 : _mainalbums.Count;

}
}


#line 5644
public int WorkCount
{
  
#line 5646
get
{
  
#line 5649
return _works.Count;

}
}


#line 5652
public int InterestingWorkCount
{
  
#line 5654
get
{
  
#line 5657
return _works.Count;

}
}




#line 5664
public bool IsIdentified
{
  
#line 5666
get
{
  
#line 5668
return _Flag(LibraryPerformerFlags.IsIdentified);

}
}




#line 5675
public Image Avatar
{
  
#line 5677
get
{
  
#line 5679
return _avatar;

}
}


#line 5682
public int? AvatarCount
{
  
#line 5684
get
{
  
#line 5686
return _avatarCount;

}
}


#line 5689
public Image Photo
{
  
#line 5691
get
{
  
#line 5693
return _photo;

}
}


// The image a performer is shown with: its avatar, else its photo (both start from the main image).
public Image MainImage => Avatar ?? Photo;

#line 5696
public int? PhotoCount
{
  
#line 5698
get
{
  
#line 5700
return _photoCount;

}
}

#line 5702
public bool HasLegacyImage
{
  
#line 5704
get
{
  
#line 5706
return _hasLegacyImage;

}
}




#line 5713
public bool IsLocalMetadata
{
  
#line 5715
get
{
  
#line 5717
return _Flag(LibraryPerformerFlags.IsLocalMetadata);

}
}




#line 5724
public IList<LibraryAlbum> MainAlbums
{
  
#line 5726
get
{
  
#line 5728
return _mainalbums ?? (IList<LibraryAlbum>)Array.Empty<LibraryAlbum>();

}
}


#line 5731
public IEnumerable<LibraryAlbum> AppearanceAlbums
{
  
#line 5733
get
{
  
#line 5735
return _appearancealbums is null ? Array.Empty<LibraryAlbum>() : _appearancealbums.Keys;

}
}


#line 5738
/// <summary>
/// True exactly while the main-album list exists, that is, while at least one main album is
/// registered.
/// </summary>
public bool IsMainPerformer
{
  
#line 5740
get
{
  
#line 5742
return _mainalbums is not null;

}
}


#line 5745
public CheapSet<LibraryWork> Works
{
  
#line 5747
get
{
  
#line 5749
return _works;

}
}


#line 5752
public bool IsComposer
{
  
#line 5754
get
{
  
#line 5756
return _works.HasAtLeastOne;

}
}


#line 5759
/// <summary>
/// True once any conductor credit is counted.
/// </summary>
public bool IsConductor
{
  
#line 5761
get
{
  
#line 5763
return _conductorcreditcount > 0 ? true : false;

}
}


#line 5766
public NullDateValue BirthDate
{
  
#line 5768
get
{
  
#line 5770
return _birthdate;

}
}


#line 5773
public NullDateValue DeathDate
{
  
#line 5775
get
{
  
#line 5777
return _deathdate;

}
}


#line 5780
public LibraryPlace BirthPlace
{
  
#line 5782
get
{
  
#line 5784
return _birthplace;

}
}


#line 5787
public LibraryPlace DeathPlace
{
  
#line 5789
get
{
  
#line 5791
return _deathplace;

}
}


#line 5794
public LibraryCountry Country
{
  
#line 5796
get
{
  
#line 5798
return _country;

}
}




#line 5805
public PerformerType Type
{
  
#line 5807
get
{
  
#line 5809
return _type;

}
}




#line 5816
public YearRangeValue YearsActive
{
  
#line 5818
get
{
  
#line 5820
return _yearsactive;

}
}


#line 5823
public YearRangeValue YearsAlive
{
  
#line 5825
get
{
  
#line 5827
return _yearsalive;

}
}




#line 5834
internal ShortList<long> SourceIds
{
  
#line 5836
get
{
  
#line 5838
return _sourceids;

}
}




#line 5845
public bool IsExportSupported
{
  
#line 5847
get
{
  
#line 5849
return _Flag(LibraryPerformerFlags.IsExportSupported);

}
}


#line 5852
public bool IsComposerExportSupported
{
  
#line 5854
get
{
  
#line 5856
return _Flag(LibraryPerformerFlags.IsComposerExportSupported);

}
}




#line 5863
public CheapSet<LibraryTag> PerformerTags
{
  
#line 5865
get
{
  
#line 5867
return _performer_tags;

}
}


#line 5870
public CheapSet<LibraryTag> ComposerTags
{
  
#line 5872
get
{
  
#line 5874
return _composer_tags;

}
}




#line 5881
public IEnumerable<LibraryGenre> Genres
{
  
#line 5883
get
{
  
#line 5885
return _genres;

}

}


#line 5888
public ShortList<LibraryGenre> LocalGenres
{
  
#line 5890
get
{
  
#line 5892
return _localgenres;

}
}


#line 5895
public ShortList<LibraryGenre> MetadataGenres
{
  
#line 5897
get
{
  
#line 5899
return _metagenres;

}
}


#line 5902
public ShortList<LibraryGenre> EditGenres
{
  
#line 5904
get
{
  
#line 5906
return _editgenres;

}
}


#line 5909
public CheapSet<LibraryPeriod> Periods
{
  
#line 5911
get
{
  
#line 5913
return _periods;

}
}


#line 5916
/// <summary>
/// True with any main album or at least one performer credit; conductor credits count as performer
/// credits.
/// </summary>
public bool IsPerformerInteresting
{
  
#line 5918
get
{
  
#line 5920
return !(_mainalbums is null) || _performercreditcount > 0;

}
}


#line 5923
public bool IsProductionInteresting
{
  
#line 5925
get
{
  
#line 5927
return _productioncreditcount > 0;

}
}




#line 5934
public bool IsClassicalComposer
{
  
#line 5936
get
{
  
#line 5938
return _isclassicalcomposer;

}
}


#line 5941
/// <summary>
/// True with at least one work or the classical-composer mark from the data.
/// </summary>
public bool IsComposerInteresting
{
  
#line 5943
get
{
  
#line 5945
return _works.HasAtLeastOne || _isclassicalcomposer;

}
}


#line 5948
public bool IsVariousArtists
{
  
#line 5950
get
{
  
#line 5952
return _Flag(LibraryPerformerFlags.IsVariousArtists);

}
}


#line 5955
public bool IsUnknownComposer
{
  
#line 5957
get
{
  
#line 5959
return _Flag(LibraryPerformerFlags.IsUnknownComposer);

}
}


#line 5962
public bool IsNameOnly
{
  
#line 5964
get
{
  
#line 5966
// Various artists and unknown composer also report as name-only, even when the name-only flag is
// clear.
return _Flag(LibraryPerformerFlags.IsNameOnly) || IsVariousArtists || IsUnknownComposer;

}
}


#line 5969
public bool IsSoundtrack
{
  
#line 5971
get
{
  
#line 5973
return _Flag(LibraryPerformerFlags.IsSoundtrack);

}
}


#line 5976
/// <summary>
/// Each read returns a new list copied from the set.
/// </summary>
public IList<LibraryPerformer> MemberOf
{
  
#line 5979
get
{
  
#line 5981
return _memberof.ToList();

}
}


#line 5984
public IList<LibraryPerformer> Founded
{
  
#line 5987
get
{
  
#line 5989
return _founded.ToList();

}
}


#line 5992
public IList<LibraryPerformer> Members
{
  
#line 5995
get
{
  
#line 5997
return _members.ToList();

}
}




#line 6004
public double? PerformerPopularity
{
  
#line 6006
get
{
  
#line 6008
return _performer_popularity;

}
}


#line 6011
public double? ComposerPopularity
{
  
#line 6013
get
{
  
#line 6015
return _composer_popularity;

}
}


#line 6018
public double? Classicalness
{
  
#line 6020
get
{
  
#line 6022
return _classicalness;

}
}


#line 6025
public double? Composerness
{
  
#line 6027
get
{
  
#line 6029
return _composerness;

}
}


#line 6032
public double? Conductorness
{
  
#line 6034
get
{
  
#line 6036
return _conductorness;

}
}


#line 6039
public double? Ensembleness
{
  
#line 6041
get
{
  
#line 6043
return _ensembleness;

}
}


#line 6046
public double? Producerness
{
  
#line 6048
get
{
  
#line 6050
return _producerness;

}
}


#line 6053
public double? AlbumArtistness
{
  
#line 6055
get
{
  
#line 6057
return _albumartistness;

}
}


#line 6060
public double? Performerness
{
  
#line 6062
get
{
  
#line 6064
return _performerness;

}
}


#line 6067
/// <summary>
/// Reports the first source id, or null when there are none.
/// </summary>
internal long? ExternalPerformerId
{
  
#line 6069
get { return SourceIds.Count > 0 ? SourceIds[0] : null; }
}




#line 6076
/// <summary>
/// The relation sets are projected to `PerformerLite` inside `Read`, and a fresh list is built on
/// each call.
/// </summary>
public DataList<PerformerLite> SafeMembers
{
  
#line 6078
get
{
  
#line 6080
return Read(self =>
{
  
#line 6082
return self._members.Select<LibraryPerformer, PerformerLite>((x) => x).ToDataList();
});

}
}


#line 6085
public DataList<PerformerLite> SafeConducted
{
  
#line 6087
get
{
  
#line 6089
return Read(self =>
{
  
#line 6091
return self._conducted.Select<LibraryPerformer, PerformerLite>((x) => x).ToDataList();
});

}
}


#line 6094
public DataList<PerformerLite> SafeConductors
{
  
#line 6096
get
{
  
#line 6098
return Read(self =>
{
  
#line 6100
return self._conductors.Select<LibraryPerformer, PerformerLite>((x) => x).ToDataList();
});

}
}


#line 6103
public DataList<PerformerLite> SafeFounded
{
  
#line 6105
get
{
  
#line 6107
return Read(self =>
{
  
#line 6109
return self._founded.Select<LibraryPerformer, PerformerLite>((x) => x).ToDataList();
});

}
}


#line 6112
public DataList<PerformerLite> SafeFounders
{
  
#line 6114
get
{
  
#line 6116
return Read(self =>
{
  
#line 6118
return self._founders.Select<LibraryPerformer, PerformerLite>((x) => x).ToDataList();
});

}
}


#line 6121
public DataList<PerformerLite> SafeMemberOf
{
  
#line 6123
get
{
  
#line 6125
return Read(self =>
{
  
#line 6127
return self._memberof.Select<LibraryPerformer, PerformerLite>((x) => x).ToDataList();
});

}
}




#line 6137
/// <summary>
/// Collects every genre in `_genres` together with all of its parents, without duplicates.
/// </summary>
internal IEnumerable<LibraryGenre> GetGenresAndAncestors()
{
  
#line 6139
HashSet<LibraryGenre> hs = new HashSet<LibraryGenre>();
foreach(var genre in _genres)
{
  
#line 6141
for(LibraryGenre test = genre;test is not null;test = test.Parent)
{
  
#line 6143
hs.Add(test);

}
}

#line 6146
return hs;

}




#line 6150
/// <summary>
/// Walks each genre's parent chain and keeps only the genres marked top-level.
/// </summary>
internal IEnumerable<LibraryGenre> GetToplevelGenres()
{
  
#line 6152
HashSet<LibraryGenre> hs = new HashSet<LibraryGenre>();
foreach(var genre in _genres)
{
  
#line 6154
for(LibraryGenre test = genre;test is not null;test = test.Parent)
{
  
#line 6156
if(test.IsToplevel)
{
  
#line 6158
hs.Add(test);

}

}
}

#line 6162
return hs;

}




#line 6166
/// <summary>
/// Checks the local, metadata and edit lists in turn, stopping at the first match.
/// </summary>
internal bool HasGenre(LibraryGenre findgenre)
{
  
#line 6168
foreach(var genre in LocalGenres)
{
  
#line 6170
if(genre == findgenre)
{
  
#line 6172
return true;

}
}

#line 6175
foreach(var genre in MetadataGenres)
{
  
#line 6177
if(genre == findgenre)
{
  
#line 6179
return true;

}
}

#line 6182
foreach(var genre in EditGenres)
{
  
#line 6184
if(genre == findgenre)
{
  
#line 6186
return true;

}
}

#line 6189
return false;

}


#line 6192
/// <summary>
/// Returns the timestamp of the first favorite row for the profile, or null when none is favorite.
/// </summary>
internal DateTime? GetIsFavoriteTimestamp(Guid profileid)
{
  
#line 6194
foreach(LibraryProfileFavoriteBanData x in _profilefavoritebandata)
{
  
#line 6196
if(x.ProfileId == profileid && x.IsFavorite)
{
  
#line 6198
return x.StateTimestamp;

}
}

#line 6201
return null;

}




#line 6215
internal bool GetIsFavorite(Guid profileid)
{
  
#line 6217
return _profilefavoritebandata.Any((x) => x.ProfileId == profileid && x.IsFavorite);

}


#line 6220
internal bool GetIsFavoriteAnyProfile()
{
  
#line 6222
return _profilefavoritebandata.Any((x) => x.IsFavorite);

}






#line 6234
internal bool GetIsBanned(Guid profileid)
{
  
#line 6236
return _profilefavoritebandata.Any((x) => x.ProfileId == profileid && x.IsBanned);

}




#line 6244
public bool GetIsListenLater(Guid profileid)
{
  
#line 6246
return _profilelistenlaterdata.Any((x) => x.ProfileId == profileid && x.IsPending);

}

// The profile's own mark on the performer: favorite or banned first, then listen-later, else
// Cleared.
internal ProfileMediaState ProfileState(Sooid profileid)
{
if (GetIsFavorite(profileid.GuidData))
return ProfileMediaState.Favorite;
// Favorite is checked first, so a profile with both a favorite row and a ban row reports Favorite.
if (GetIsBanned(profileid.GuidData))
return ProfileMediaState.Banned;
if (GetIsListenLater(profileid.GuidData))
return ProfileMediaState.ListenLater;
return ProfileMediaState.Cleared;
}







#line 6261
internal bool GetIsDiscoveryStripHidden(Guid profileid)
{
  
#line 6263
// True only if the profile has a discovery-strip row marked hidden.
return _profilediscoverystripdata.Any((x) => x.ProfileId == profileid && x.Hidden);

}


#line 6266
internal int GetPlayCount(Guid profileid)
{
  
#line 6268
return _lastplay.FirstOrDefault(x => x.ProfileId == profileid).PlayCount;

}

#line 6270
/// <summary>
/// Returns the last-play time from the profile's first row, or null when the profile has no row.
/// </summary>
internal DateTime? GetLastPlay(Guid profileid)
{
  
#line 6272
foreach(LibraryProfileLastPlay last in _lastplay)
{
  
#line 6274
if(last.ProfileId == profileid)
{
  
#line 6276
return last.LastPlay;

}
}

#line 6279
return null;

}


#line 6282
internal int GetSecondsPlayed(Guid profileid)
{
  
#line 6284
return _lastplay.FirstOrDefault(x => x.ProfileId == profileid).SecondsPlayed;

}


#line 6287
internal int GetSecondsPlayedTotal()
{
  
#line 6289
// Sums seconds played across all profiles.
return _lastplay.Sum(x => x.SecondsPlayed);

}




#line 6294
internal int GetComposerSecondsPlayed(Guid profileid)
{
  
#line 6296
return _composerlastplay.FirstOrDefault(x => x.ProfileId == profileid).SecondsPlayed;

}


#line 6299
internal int GetComposerSecondsPlayedTotal()
{
  
#line 6301
return _composerlastplay.Sum(x => x.SecondsPlayed);

}


#line 6304
internal int GetComposerPlayCount(Guid profileid)
{
  
#line 6306
return _composerlastplay.FirstOrDefault(x => x.ProfileId == profileid).PlayCount;

}


#line 6309
internal DateTime? GetComposerLastPlay(Guid profileid)
{
  
#line 6311
foreach(LibraryProfileLastPlay last in _composerlastplay)
{
  
#line 6313
if(last.ProfileId == profileid)
{
  
#line 6315
return last.LastPlay;

}
}

#line 6318
return null;

}



#line 6323
/// <summary>
/// Fills only the id and the name. The composer version below fills the same two fields.
/// </summary>
internal TransportDb.PerformerMetadata ToTransportMetadata()
{
  
#line 6325
TransportDb.PerformerMetadata metadata = new TransportDb.PerformerMetadata();
metadata.PerformerId = PerformerId;
metadata.Name = Name;
return metadata;

}


#line 6329
internal TransportDb.PerformerMetadata ToTransportMetadataForComposer()
{
  
#line 6331
TransportDb.PerformerMetadata metadata = new TransportDb.PerformerMetadata();
metadata.PerformerId = PerformerId;
metadata.Name = Name;
return metadata;

}




#line 6337
/// <summary>
/// Union of main albums, appearance albums and the albums of composed tracks; tracks without an
/// album are skipped.
/// </summary>
public IEnumerable<LibraryAlbum> GetAlbumBrowseCandidates()
{
  
#line 6340
HashSet<LibraryAlbum> set = new HashSet<LibraryAlbum>();
foreach(LibraryAlbum album in MainAlbums)
{
  
#line 6342
set.Add(album);

}

#line 6345
foreach(LibraryAlbum album in AppearanceAlbums)
{
  
#line 6347
set.Add(album);

}

#line 6350
foreach(var track in ComposedTracks)
{
  
#line 6352
var album = track.Album;
if(album != null)
{
  
#line 6354
set.Add(album);

}
}

#line 6358
return set;

}




#line 6362
/// <summary>
/// Collects the tracks of main and appearance albums, then adds every track of each performance
/// those tracks belong to.
/// </summary>
public IEnumerable<LibraryTrack> GetTrackBrowseCandidates()
{
  
#line 6364
var set = new HashSet<LibraryTrack>();

#line 6366
HashSet<LibraryPerformance>? performances = null;
foreach(var album in MainAlbums)
{
  
#line 6368
foreach(var track in album.Tracks)
{
  
#line 6370
_TryAddTrack(track);

}
}
foreach(var album in AppearanceAlbums)
{
  
#line 6372
foreach(var track in album.Tracks)
{
  
#line 6374
_TryAddTrack(track);

}
}
if(performances != null)
{
  
#line 6376
foreach(var performance in performances)
{
  
#line 6378
foreach(var track in performance.Tracks)
{
  
#line 6380
set.Add(track);

}
}
}
return set;

#line 6385
// A performance is recorded only on a track's first insertion, and the set of performances is
// created on first need.
void _TryAddTrack(LibraryTrack track)
{
    
#line 6387
if(set.Add(track))
{
      
#line 6389
if(track.Performance != null)
{
        
#line 6391
(performances ??= new HashSet<LibraryPerformance>()).Add(track.Performance);

}
}
}
}




#line 6398
/// <summary>
/// Lazily walks works, then their performances, then the performances' tracks; nothing is cached.
/// </summary>
public IEnumerable<LibraryTrack> ComposedTracks
{
  
#line 6400
get
{
  
#line 6402
foreach(LibraryWork work in Works)
{
  
#line 6404
foreach(LibraryPerformance performance in work.Performances)
{
  
#line 6406
foreach(LibraryTrack track in performance.Tracks)
{
  
#line 6408
yield return track;

}
}
}
}
}


#line 6414
public IEnumerable<LibraryTrack> Tracks
{
  
#line 6416
get
{
  
#line 6418
foreach(LibraryAlbum album in MainAlbums)
{
  
#line 6420
foreach(LibraryTrack track in album.Tracks)
{
  
#line 6422
yield return track;

}
}
}
}


#line 6428
public IEnumerable<LibraryTrack> TracksInOrder
{
  
#line 6430
get
{
  
#line 6432
// Reading this can sort the main-album list as a side effect.
foreach(LibraryAlbum album in MainAlbumsInOrder)
{
  
#line 6434
foreach(LibraryTrack track in album.TracksInOrder)
{
  
#line 6436
yield return track;

}
}
}
}




#line 6442
/// <summary>
/// Persistent id made of the broker id, the library id and every source id in order.
/// </summary>
public TinyPersistentPerformerId ToTinyPersistentId()
{
  
#line 6444
return new TinyPersistentPerformerId()
  
#line 6446
{
  
#line 6448
BrokerId = Broker.Modules.Core.Api.BrokerId,
  
#line 6450
LibraryPerformerId = _performerid,

  
#line 6455
ExternalPerformerIds = _sourceids.ToList(),
  
#line 6457
};

}


#line 6459
public PersistentPerformerId ToPersistentId()
{
  
#line 6461
return new PersistentPerformerId()
  
#line 6463
{
  
#line 6465
BrokerId = Broker.Modules.Core.Api.BrokerId,
  
#line 6467
LibraryPerformerId = TinySooid.Get(_performerid),

  
#line 6472
ExternalPerformerIds = _sourceids.Select(x => TinySooid.Get(x)).ToList(),
  
#line 6474
};

}




#line 6478
/// <summary>
/// Matches on the library id, or else on any external id shared with this performer's source ids.
/// </summary>
public bool Matches (TinyPersistentPerformerId tpid)
{
  
#line 6480
if(tpid.LibraryPerformerId is not null &&
 
#line 6482
tpid.LibraryPerformerId == _performerid)
{
  
#line 6484
return true;

}

foreach(var external_id in tpid.ExternalPerformerIds)
{
  
#line 6488
foreach(var id in _sourceids)
{
  
#line 6490
if(external_id == id)
{
  
#line 6492
return true;

}
}
}

#line 6497
return false;

}



#line 6501
long PerformerBase.PerformerId
{
  
#line 6503
get { return Read(self => self._performerid); }
}



#line 6506
Zalsabex.Broker.Api.Broker PerformerBase.Broker
{
  
#line 6508
get { return Broker.Modules.Core.Api; }
}


#line 6511
MediaSource PerformerBase.Source
{
  
#line 6513
get { return MediaSource.Library; }
}



#line 6516
string PerformerLite.Name
{
  
#line 6518
get { return Read(self => self.Name); }
}


#line 6521
string PerformerLite.FilterKey
{
  
#line 6523
get { return Read(self => self.FilterKey); }
}


#line 6526
PerformerType PerformerLite.Type
{
  
#line 6528
// Reads through `SafeType`, which already wraps the field in `Read`.
get { return SafeType; }
}


#line 6531
bool PerformerLite.IsIdentified
{
  
#line 6533
get { return Read(self => self.IsIdentified); }
}


#line 6536
bool PerformerLite.IsNameOnly
{
  
#line 6538
get { return Read(self => self.IsNameOnly); }
}


#line 6541
bool PerformerLite.IsProductionInteresting
{
  
#line 6543
get { return Read(self => self.IsProductionInteresting); }
}


#line 6546
string PerformerLite.LastFirstName
{
  
#line 6548
get { return Read(self => self.LastFirstName); }
}


#line 6551
string PerformerLite.SortKey
{
  
#line 6553
get { return Read(self => self.SortKey); }
}


#line 6556
string PerformerLite.LastFirstSortKey
{
  
#line 6558
get { return Read(self => self.LastFirstSortKey); }
}


#line 6561
LocalizedTextLookup PerformerLite.LocalizedName
{
  
#line 6563
get { return Read(self => self._localizedName); }
}

// The library keeps no description of a performer.
string PerformerLite.Description => null;


#line 6566
int? PerformerLite.MainPerformerAlbumCount
{
  
#line 6568
get { return Read(self => self.MainPerformerAlbumCount); }
}


#line 6571
int? PerformerLite.MainPerformerAlbumCountIncludingHidden
{
  
#line 6573
get { return Read(self => self.MainPerformerAlbumCountIncludingHidden); }
}


#line 6576
int? PerformerLite.WorkCount
{
  
#line 6578
get { return Read(self => self.WorkCount); }
}


#line 6581
Zalsabex.Broker.Api.Image PerformerLite.Avatar
{
  
#line 6583
get { return Read(self => self._avatar); }
}


#line 6586
int? PerformerLite.AvatarCount
{
  
#line 6588
get { return Read(self => self._avatarCount); }
}


#line 6591
Zalsabex.Broker.Api.Image PerformerLite.Photo
{
  
#line 6593
get { return Read(self => self._photo); }
}


#line 6596
int? PerformerLite.PhotoCount
{
  
#line 6598
get { return Read(self => self._photoCount); }
}


#line 6601
bool PerformerLite.HasLegacyImage
{
  
#line 6603
get { return Read(self => self._hasLegacyImage); }
}


#line 6606
ProfileData<bool> PerformerLite.IsFavorite
{
  
#line 6608
// Wraps the current favorite and ban rows so the caller can look them up per profile.
get { return Read(self => new IsFavoriteProfileData(_profilefavoritebandata)); }
}


#line 6611
ProfileData<bool> PerformerLite.IsBanned
{
  
#line 6613
get { return Read(self => new IsBannedProfileData(_profilefavoritebandata)); }
}


#line 6616
ProfileData<bool> PerformerLite.IsListenLater
{
  
#line 6618
get { return Read(self => new IsListenLaterPendingData(_profilelistenlaterdata)); }
}


#line 6621
ProfileData<bool> PerformerLite.IsDiscoveryStripHidden
{
  
#line 6623
get { return Read(self => new IsDiscoveryStripHiddenData(_profilediscoverystripdata)); }
}


#line 6626
ProfileData<PlayInfo> PerformerLite.PlayInfo
{
  
#line 6628
get { return Read(self => new PlayInfoProfileData(_lastplay)); }
}


#line 6631
ProfileData<int> PerformerLite.FavoriteCount
{
  
#line 6633
get { return Read(self => new FavoriteCountProfileData(_favoritecounts)); }
}


#line 6636
bool PerformerLite.IsExportSupported
{
  
#line 6638
get { return Read(self => self.IsExportSupported); }
}


#line 6641
bool PerformerLite.IsComposerExportSupported
{
  
#line 6643
get { return Read(self => self.IsComposerExportSupported); }
}


#line 6646
bool PerformerLite.IsComposerInteresting
{
  
#line 6648
get { return Read(self => self.IsComposerInteresting); }
}


#line 6651
bool PerformerLite.IsClassicalComposer
{
  
#line 6653
get { return Read(self => self.IsClassicalComposer); }
}


#line 6656
bool PerformerLite.IsPerformerInteresting
{
  
#line 6658
get { return Read(self => self.IsPerformerInteresting); }
}


#line 6661
bool PerformerLite.IsVariousArtists
{
  
#line 6663
get { return Read(self => self.IsVariousArtists); }
}


#line 6666
bool PerformerLite.IsUnknownComposer
{
  
#line 6668
get { return Read(self => self.IsUnknownComposer); }
}


#line 6671
DataList<TagLite> PerformerLite.PerformerTags
{
  
#line 6673
get
{
  
#line 6675
return Read(self =>
{
  
#line 6677
return self._performer_tags.Select<LibraryTag, TagLite>((x) => x).ToDataList();
});

}
}


#line 6680
DataList<TagLite> PerformerLite.ComposerTags
{
  
#line 6682
get
{
  
#line 6684
return Read(self => self._composer_tags.Select<LibraryTag, TagLite>((x) => x).ToDataList());

}
}


#line 6687
double? PerformerLite.PerformerPopularity
{
  
#line 6689
get { return Read(self => self._performer_popularity); }
}


#line 6692
double? PerformerLite.ComposerPopularity
{
  
#line 6694
get { return Read(self => self._composer_popularity); }
}


#line 6697
double? PerformerLite.Classicalness
{
  
#line 6699
get { return Read(self => self._classicalness); }
}


#line 6702
double? PerformerLite.Composerness
{
  
#line 6704
get { return Read(self => self._composerness); }
}


#line 6707
double? PerformerLite.Conductorness
{
  
#line 6709
get { return Read(self => self._conductorness); }
}


#line 6712
double? PerformerLite.Ensembleness
{
  
#line 6714
get { return Read(self => self._ensembleness); }
}


#line 6717
double? PerformerLite.Producerness
{
  
#line 6719
get { return Read(self => self._producerness); }
}


#line 6722
double? PerformerLite.AlbumArtistness
{
  
#line 6724
get { return Read(self => self._albumartistness); }
}


#line 6727
double? PerformerLite.Performerness
{
  
#line 6729
get { return Read(self => self._performerness); }
}


#line 6732
string PerformerLite.BirthPlace
{
  
#line 6734
// Null when no place is set.
get { return Read(self => self._birthplace?.Name); }
}


#line 6737
string PerformerLite.DeathPlace
{
  
#line 6739
get { return Read(self => self._deathplace?.Name); }
}


#line 6742
NullDate PerformerLite.BirthDate
{
  
#line 6744
get { return Read(self => self._birthdate.ToNullDate()); }
}


#line 6747
NullDate PerformerLite.DeathDate
{
  
#line 6749
get { return Read(self => self._deathdate.ToNullDate()); }
}




#line 6753
public DataList<string> SafeGenres
{
  
#line 6755
get
{
  
#line 6757
return Read(self =>
{
  
#line 6759
// Names of the merged genres, read inside `Read`.
return self.Genres.Select(x => x.Name).ToDataList();

});

}
}


#line 6764
public DataList<string> SafeLocalGenres
{
  
#line 6766
get
{
  
#line 6768
return Read(self =>
{
  
#line 6770
return self.LocalGenres.Select<LibraryGenre, string>((x) => x.Name).ToDataList();

});

}
}


#line 6775
public DataList<string> SafeMetadataGenres
{
  
#line 6777
get
{
  
#line 6779
return Read(self =>
{
  
#line 6781
return self.MetadataGenres.Select<LibraryGenre, string>((x) => x.Name).ToDataList();

});

}
}


#line 6786
public DataList<string> SafeEditGenres
{
  
#line 6788
get
{
  
#line 6790
return Read(self =>
{
  
#line 6792
return self.EditGenres.Select<LibraryGenre, string>((x) => x.Name).ToDataList();

});

}
}


#line 6797
public DataList<string> SafePeriods
{
  
#line 6799
get
{
  
#line 6801
return Read(self => self._periods.Select((x) => x.Name).ToDataList());

}
}


#line 6804
public DataList<long> SafeSourceIds
{
  
#line 6806
get
{
  
#line 6808
return Read(self => self._sourceids.ToDataList());

}
}


#line 6811
public NullDate SafeBirthDate
{
  
#line 6813
get
{
  
#line 6815
return Read(self => self._birthdate.ToNullDate());

}
}


#line 6818
public NullDate SafeDeathDate
{
  
#line 6820
get
{
  
#line 6822
return Read(self => self._deathdate.ToNullDate());

}
}


#line 6825
public PerformerType SafeType
{
  
#line 6827
get
{
  
#line 6829
return Read(self => self._type);

}
}




#line 6840
/// <summary>
/// Does nothing when the tag is already present. Otherwise the performer is marked dirty before the
/// tag is added, which a later `OnAlive` or `OnDead` then reflects on the tag.
/// </summary>
public void AssociatePerformer(LibraryMutationEnv env, LibraryTag tag)
{
  
#line 6842
if(_performer_tags.Contains(tag))
{
  
#line 6844
return;

}

#line 6846
WriteBarrier(false);

#line 6848
env.Dirty(this, false, DirtyFlag.Load);

#line 6850
_performer_tags.Add(tag);

}




#line 6855
public void DisassociatePerformer(LibraryMutationEnv env, LibraryTag tag)
{
  
#line 6857
if(!_performer_tags.Contains(tag))
{
  
#line 6859
return;

}

#line 6861
WriteBarrier(false);

#line 6863
env.Dirty(this, false, DirtyFlag.Load);

#line 6865
_performer_tags.Remove(tag);

}




#line 6870
public void AssociateComposer(LibraryMutationEnv env, LibraryTag tag)
{
  
#line 6872
if(_composer_tags.Contains(tag))
{
  
#line 6874
return; 

}

#line 6876
WriteBarrier(false);

#line 6878
env.Dirty(this, false, DirtyFlag.Load);

#line 6880
_composer_tags.Add(tag); 

}




#line 6885
public void DisassociateComposer(LibraryMutationEnv env, LibraryTag tag)
{
  
#line 6887
if(!_composer_tags.Contains(tag)) 
{
  
#line 6889
return;

}

#line 6891
WriteBarrier(false);

#line 6893
env.Dirty(this, false, DirtyFlag.Load);

#line 6895
_composer_tags.Remove(tag);

}



#line 6900
/// <summary>
/// Shared by all performers; each handler receives the performer that changed.
/// </summary>
static Zalsabex.Concurrency.Event<Action<PerformerLite>> ChangedEvent = new();

#line 6902
public override void OnChanged()
{

#line 6909
FireEvent(ChangedEvent, h => h(this));

}


#line 6912
public event Action<PerformerLite> Changed
{
  
#line 6914
add { AddHandler(ChangedEvent, value); }
  
#line 6916
remove { RemoveHandler(ChangedEvent, value); }
}




#line 6922
public override string ToString()
{
  
#line 6924
return "LibraryPerformer[" + _performerid + ", " + (Name ?? "<noname>") + "]";

}


#line 6929
/// <summary>
/// Returns the plain filter key when no localization applies. Otherwise it caches a localized key
/// per language-preferences key; when the chosen text differs from the native text, both are folded
/// into one combined key.
/// </summary>
public string GetFilterKey(SortEnv sortEnv)
{
  
#line 6931
if(!LibraryUtils.ShouldLocalize(sortEnv, LocalizedName))
{
  
#line 6933
return _filterkey;

}

#line 6936
if(_filterkey_source == sortEnv.LanguagePreferencesKey)
{
  
#line 6938
return _filterkey;

}

#line 6940
_filterkey_source = sortEnv.LanguagePreferencesKey;


#line 6943
string text = LocalizationPicker.PickLocalization(LocalizedName, sortEnv.LanguagePreferences).Text;

string nativetext = LocalizationPicker.GetNativeLocalization(LocalizedName)?.Text;
if(nativetext != text)
{
  
#line 6946
_filterkey = KeyNameHelper.CombinedFilterKey(new string[] { text, nativetext });

}
else
{
  
#line 6950
_filterkey = KeyNameHelper.DefaultFilterKey(text, literal: true);

}

#line 6953
return _filterkey;

}




#line 6957
public string GetLocalizedSortKey(SortEnv sortEnv)
{

#line 6959
// Composers and performers each use their own last-first preference.
bool reorder = sortEnv.SortAsComposer ? sortEnv.OrderComposersByLastFirstName : sortEnv.OrderByLastFirstName;


#line 6962
if(!LibraryUtils.ShouldLocalize(sortEnv, LocalizedName))
{
  
#line 6964
// Reordered sorting falls back to the plain key when no last-first key exists.
return reorder ? _lastfirstsortkey ?? _sortkey : _sortkey;

}


#line 6967
if(_sortkey_source == sortEnv.LanguagePreferencesKey)
{
  
#line 6969
return reorder ? _lastfirstsortkey ?? _sortkey : _sortkey;

}


#line 6972
// A new language-preferences key regenerates both keys, overwriting the cached plain ones until
// the next load with a new name.
_sortkey_source = sortEnv.LanguagePreferencesKey;
(_sortkey, _lastfirstsortkey) = GenerateSortKeys(sortEnv);


#line 6975
return reorder ? _lastfirstsortkey ?? _sortkey : _sortkey;

}




#line 6980
/// <summary>
/// The first key comes from the chosen localization's text and the second from that localization's
/// own sort key; both are deduplicated through the library.
/// </summary>
public (string, string) GenerateSortKeys(SortEnv sortEnv)
{


#line 6983
var performerSortKeys = LocalizationPicker.PickLocalization(LocalizedName, sortEnv.LanguagePreferences);

return (
sortEnv.Library.Dedupe(KeyNameHelper.DefaultSortKey(performerSortKeys.Text, false)),
sortEnv.Library.Dedupe(KeyNameHelper.DefaultSortKey(performerSortKeys.SortKey, false)));

}




#line 6990
/// <summary>
/// Returns one sort key per localization, or the plain sort key alone when there are none.
/// </summary>
public IList<string> GetAllSortKeys()
{
  
#line 6992
List<string> result = new List<string>();
if(_localizedName == null || _localizedName.List.Count == 0)
{
  
#line 6994
result.Add(_sortkey);

}
else
{
  
#line 6996
result.AddRange(_localizedName.List.Select(lt => lt.SortKey));

}

#line 6999
return result;

}




#line 7003
long ISortablePerformer.PerformerId { get { return _performerid; } }




#line 7006
string ISortablePerformer.GetPerformerSortKey(SortEnv env)
{
  
#line 7008
return GetLocalizedSortKey(env);

}




#line 7012
string ISortablePerformer.GetComposerSortKey(SortEnv env)
{
  
#line 7014
// Composer sorting uses the same localized key; the last-first choice is made from the composer
// flag in the sort environment.
return GetLocalizedSortKey(env);

}




#line 7020
string ISortablePerformer.GetFilterKey(SortEnv env)
{
  
#line 7022
return GetFilterKey(env);

}




#line 7025
int? ISortablePerformer.GetMainPerformerAlbumCount(SortEnv env)
{
  
#line 7027
// Hidden main albums count only when the sort environment asks for them.
return env.IncludeHidden ? MainPerformerAlbumCountIncludingHidden : MainPerformerAlbumCount;

}




#line 7031
int? ISortablePerformer.GetWorkCount(SortEnv env)
{
  
#line 7033
return WorkCount;

}




#line 7037
int ISortablePerformer.GetSecondsPlayed(SortEnv env)
{
  
#line 7039
return GetSecondsPlayed(env.ProfileId.GuidData);

}




#line 7043
int ISortablePerformer.GetComposerSecondsPlayed(SortEnv env)
{
  
#line 7045
return GetComposerSecondsPlayed(env.ProfileId.GuidData);

}




#line 7049
IList<string> ISortablePerformer.GetAllSortKeys()
{
  
#line 7051
return GetAllSortKeys();

}




#line 7055
NullDateValue ISortablePerformer.BirthDate
{
  
#line 7057
get
{
  
#line 7059
return _birthdate;

}
}




#line 7063
NullDateValue ISortablePerformer.DeathDate
{
  
#line 7065
get
{
  
#line 7067
return _deathdate;

}
}
}

}
