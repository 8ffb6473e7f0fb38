/*
 * Converts a PerformerQueryCriteria to and from a tagged binary form for the remoting layer.
 * Serialize writes each property that differs from its default as an id followed by its value, and
 * ends with id 0. Populate reads such a stream back into an object, usually one Create has just
 * made. It looks each incoming id up in the property mapping table and dispatches on that entry's
 * local id. Nested objects such as the ordering, tags, locations, genre objects and similar
 * performers pass through the shared IRemotingContext in both directions. Strings, bools, integers
 * and enum values go through RemotingUtils, and every list uses one layout: length prefix, element
 * count, then the elements.
 */
using System;

using Zalsabex.Broker.Remoting;
using Base;

using System.IO;

using System.Collections.Generic;

#pragma warning disable 1591
/// <summary>
/// Implements the ITypeAdapter contract for one criteria type. The only state is the context passed
/// to the constructor, and nothing here changes it, so the result of a call never depends on
/// earlier calls to this adapter. Populate and Serialize are the two halves of one format and must
/// be changed together: any new property needs a write block in Serialize and a matching case in
/// Populate, both keyed by the same PropertyIds value.
/// </summary>
public class Eldelin_Broker_Api_PerformerQueryCriteria_Adapter : ITypeAdapter {
    /// <summary>
    /// Assigned once in the constructor and never reassigned. Every nested read in Populate and
    /// every nested write in Serialize goes through this field. A criteria object that has no
    /// nested properties set never touches it.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// The context resolves nested objects on read (GetObject) and writes them on write
    /// (PutObject), covering ordering, tags, locations, genres and performers.
    /// </summary>
    public Eldelin_Broker_Api_PerformerQueryCriteria_Adapter(IRemotingContext cx) {
        // Stored as given, with no null check. A null context would only surface later, at the
        // first property that needs GetObject or PutObject.
        _cx = cx;
    }

    /// <summary>
    /// Bounds the starting capacity of a list by the bytes left in the buffer, so a large element
    /// count read from the wire never reserves more slots than the remaining input could hold. Each
    /// element takes at least one byte here, so this is an upper bound that costs nothing when
    /// honest. For example, length 1000000 with r.Length 100 and pos 40 gives 60. A count past the
    /// buffer end gives 0, and so does a negative count.
    /// </summary>
    private static int Capacity(int length, byte[] r, int pos) {
        // Min takes the smaller of the claimed count and the bytes left, and Max lifts any
        // negative result to 0, because the List constructor rejects a negative capacity. Worked
        // cases with r.Length 100: length 5 at pos 40 gives Min(5, 60) = 5. Length -5 at pos 40
        // gives Min(-5, 60) = -5, which becomes 0. Length 10 at pos 120 gives Min(10, -20) = -20,
        // which also becomes 0.
        return Math.Max(0, Math.Min(length, r.Length - pos));
    }

    /// <summary>
    /// The oid is not used; every call returns a new criteria object with its default values.
    /// Populate relies on those defaults for every property the sender omitted.
    /// </summary>
    public object Create(long oid) {
        // No state is kept between calls, so two calls with the same oid still produce two
        // separate objects. Any identity tracking by oid has to happen in the caller.
        return new Zalsabex.Broker.Api.PerformerQueryCriteria();
    }

    /// <summary>
    /// Fills obj from r starting at pos, moving pos forward as each value is consumed. On a normal
    /// return pos sits just past the terminating id 0, ready for whatever follows in the buffer.
    /// Only properties present on the wire are assigned. Every other field keeps its current value,
    /// so calling this on a reused object would leave earlier values in place for omitted
    /// properties.
    /// </summary>
    public void Populate(PropertyMapping[] props,object obj,bool initial,byte[] r, ref int pos) {
        // The cast throws InvalidCastException when obj is not a PerformerQueryCriteria, before
        // any byte of r is read, so pos is unchanged in that case.
        var cvt = (Zalsabex.Broker.Api.PerformerQueryCriteria)obj;
        // Holds the wire id of the property being read. It is declared outside the loop because
        // the loop condition both assigns it and tests it against 0.
        int id;
        // Reads tagged properties until it reaches id 0, which Serialize writes as its last step.
        // Each id indexes the wire's property mapping, not the local PropertyIds enum. The
        // mapping's LocalId selects the field, so both sides can number properties differently.
        // Properties may arrive in any order. A property that appears twice keeps only its last
        // value.
        while ((id = RemotingUtils.ReadFlexInt(r,ref pos)) != 0) {
          // An id outside the mapping table means the stream and the mapping disagree, so reading
          // stops here. Guessing how many bytes to skip would corrupt every later property.
          if (id < 0 || id >= props.Length) {
            // Properties read before the bad id stay assigned on the object. pos is left just past
            // the id that failed, so the caller cannot resume reading from a known boundary.
            throw new InvalidDataException("Unknown property id " + id);
          }
          // Index 0 is never looked up here, because id 0 ends the loop before this line runs. The
          // first entry of props is therefore never used for a property.
          PropertyMapping p = props[id];
          // Each case label is a value of this build's PropertyIds enum. A mapping entry whose
          // LocalId matches none of them falls through to the default branch and is skipped.
          switch (p.LocalId) {
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.Ordering: {
              // Nested objects are delegated to the context, which reads the whole object and
              // advances pos past it. The cast assumes the stream holds a PerformerQueryOrdering
              // at this point.
              cvt.Ordering = (Zalsabex.Broker.Api.PerformerQueryOrdering) _cx.GetObject(r,ref pos);
              // No null check follows the read. Whatever GetObject returns, including null if the
              // context yields it, is stored as the ordering.
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.LanguagePreferences: {

                {
                    // Consumes the length prefix that BeginLengthPrefix/EndLengthPrefix place
                    // around every list in Serialize. Its value is not needed here because the
                    // elements are read one by one. It must still be read so the next read lands
                    // on the element count. Every list case below follows this same layout:
                    // prefix, count, then the elements.
                    RemotingUtils.ReadInteger(r,ref pos);
                    // The element count comes right after the discarded prefix. For example, a
                    // count of 3 makes the loop below call ReadString three times, each call
                    // moving pos past one string.
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Assigning a new list replaces any earlier value rather than appending to it.
                    // A count of zero yields an empty list, not null, so an empty list and an
                    // absent one stay distinct across a round trip.
                    cvt.LanguagePreferences=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    // The loop trusts the element count, not the clamped capacity. A count larger
                    // than the data fails inside the element reads, not at allocation. A negative
                    // count reads no elements.
                    for (int i=0; i < length; i++) {
                        // Elements are appended in wire order, which is the order Serialize
                        // enumerated the sender's list, so list order survives the round trip.
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.LanguagePreferences.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.UiLanguage: {
              // A string property is on the wire only when the sender's value was non-null. An
              // absent UiLanguage therefore keeps the value the object already had.
              cvt.UiLanguage = RemotingUtils.ReadString(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.IncludeHidden: {
              // The value is read and stored as sent, so a stream that carries an explicit false
              // also sets the field to false. Serialize in this file only ever sends true for
              // these flags.
              cvt.IncludeHidden = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.IncludeInterestingComposers: {
              // Interesting and uninteresting composers are two independent flags, each with its
              // own id. Reading one never touches the other.
              cvt.IncludeInterestingComposers = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.IncludeUninterestingComposers: {
              cvt.IncludeUninterestingComposers = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsClassicalComposer: {
              // Require and Exclude variants are separate properties, read independently. This
              // adapter does not relate them to each other; each simply takes whatever value the
              // wire carries.
              cvt.RequireIsClassicalComposer = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsClassicalComposer: {
              cvt.ExcludeIsClassicalComposer = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequiresMissingItems: {
              cvt.RequiresMissingItems = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.Substring: {
              // Substring and TextFilter are distinct string properties with distinct ids, each
              // read with the same string form as UiLanguage.
              cvt.Substring = RemotingUtils.ReadString(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.TextFilter: {
              cvt.TextFilter = RemotingUtils.ReadString(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsMainPerformer: {
              // The main-performer, composer and conductor flags below all follow the same
              // single-boolean pattern as IncludeHidden.
              cvt.RequireIsMainPerformer = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsMainPerformer: {
              cvt.ExcludeIsMainPerformer = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsComposer: {
              cvt.RequireIsComposer = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsComposer: {
              cvt.ExcludeIsComposer = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsConductor: {
              cvt.RequireIsConductor = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsConductor: {
              cvt.ExcludeIsConductor = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequirePerformerTags: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // The capacity is clamped the same way as for the string lists. A tag object
                    // always spans more than one byte, so the clamp is only an upper bound here.
                    cvt.RequirePerformerTags=new System.Collections.Generic.List<Zalsabex.Broker.Api.TagLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        // Each tag is a full nested object read by the context, so the element
                        // count alone does not tell how many bytes the list spans.
                        Zalsabex.Broker.Api.TagLite v = (Zalsabex.Broker.Api.TagLite) _cx.GetObject(r,ref pos);
                        cvt.RequirePerformerTags.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludePerformerTags: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Same layout and reading steps as RequirePerformerTags; only the target
                    // property differs.
                    cvt.ExcludePerformerTags=new System.Collections.Generic.List<Zalsabex.Broker.Api.TagLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.TagLite v = (Zalsabex.Broker.Api.TagLite) _cx.GetObject(r,ref pos);
                        cvt.ExcludePerformerTags.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireComposerTags: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Composer tags use the same TagLite element type and layout as the performer
                    // tag lists above.
                    cvt.RequireComposerTags=new System.Collections.Generic.List<Zalsabex.Broker.Api.TagLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.TagLite v = (Zalsabex.Broker.Api.TagLite) _cx.GetObject(r,ref pos);
                        cvt.RequireComposerTags.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeComposerTags: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Reads the excluded composer tags exactly as the required ones, into a list
                    // of its own.
                    cvt.ExcludeComposerTags=new System.Collections.Generic.List<Zalsabex.Broker.Api.TagLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.TagLite v = (Zalsabex.Broker.Api.TagLite) _cx.GetObject(r,ref pos);
                        cvt.ExcludeComposerTags.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireLocations: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Each location is a nested object read through the context, which moves pos
                    // past the whole object before the next element is read.
                    cvt.RequireLocations=new System.Collections.Generic.List<Zalsabex.Broker.Api.Location>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.Location v = (Zalsabex.Broker.Api.Location) _cx.GetObject(r,ref pos);
                        cvt.RequireLocations.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeLocations: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Mirrors RequireLocations, filling the excluded list instead.
                    cvt.ExcludeLocations=new System.Collections.Generic.List<Zalsabex.Broker.Api.Location>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.Location v = (Zalsabex.Broker.Api.Location) _cx.GetObject(r,ref pos);
                        cvt.ExcludeLocations.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireTypes: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Performer type lists hold enum values rather than objects, so each element
                    // is read as a single integer instead of through the context.
                    cvt.RequireTypes=new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerType>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        // Enum values are read as plain integers and cast without a range check.
                        // An integer this build does not define still becomes a PerformerType
                        // value.
                        Zalsabex.Broker.Api.PerformerType v = (Zalsabex.Broker.Api.PerformerType) RemotingUtils.ReadInteger(r,ref pos);
                        cvt.RequireTypes.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeTypes: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Same raw integer reading as RequireTypes, with the same lack of a range
                    // check on each cast.
                    cvt.ExcludeTypes=new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerType>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.PerformerType v = (Zalsabex.Broker.Api.PerformerType) RemotingUtils.ReadInteger(r,ref pos);
                        cvt.ExcludeTypes.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.BirthPlacesMode: {
              // The mode arrives as a raw integer. It is present only when the sender's mode was
              // not the zero mode, so an absent mode leaves whatever Create's new object holds.
              cvt.BirthPlacesMode = (Zalsabex.Broker.Api.CriteriaMode) RemotingUtils.ReadInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireBirthPlaces: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Birth places are plain strings, read with the same prefix, count and
                    // elements layout as LanguagePreferences.
                    cvt.RequireBirthPlaces=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.RequireBirthPlaces.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeBirthPlaces: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Fills the excluded birth places the same way as the required ones.
                    cvt.ExcludeBirthPlaces=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.ExcludeBirthPlaces.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.DeathPlacesMode: {
              // Same raw integer form as BirthPlacesMode, with no range check on the cast.
              cvt.DeathPlacesMode = (Zalsabex.Broker.Api.CriteriaMode) RemotingUtils.ReadInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireDeathPlaces: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Death places repeat the string list pattern of the birth place lists.
                    cvt.RequireDeathPlaces=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.RequireDeathPlaces.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeDeathPlaces: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    cvt.ExcludeDeathPlaces=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.ExcludeDeathPlaces.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.CountriesMode: {
              // The countries mode is read like the other mode properties: a plain integer cast to
              // CriteriaMode.
              cvt.CountriesMode = (Zalsabex.Broker.Api.CriteriaMode) RemotingUtils.ReadInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireCountries: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Country lists are strings in the same length-prefixed layout as the other
                    // string lists.
                    cvt.RequireCountries=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.RequireCountries.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeCountries: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    cvt.ExcludeCountries=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.ExcludeCountries.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.PeriodsMode: {
              // The periods mode follows the same raw integer pattern as the other modes.
              cvt.PeriodsMode = (Zalsabex.Broker.Api.CriteriaMode) RemotingUtils.ReadInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequirePeriods: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Period lists are strings read element by element, just like the country
                    // lists.
                    cvt.RequirePeriods=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.RequirePeriods.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludePeriods: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    cvt.ExcludePeriods=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.ExcludePeriods.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.GenresMode: {
              // The genres mode is read as a raw integer and cast without a range check.
              cvt.GenresMode = (Zalsabex.Broker.Api.CriteriaMode) RemotingUtils.ReadInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireGenres: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Genres reach this type in two forms. These string lists are separate
                    // properties, with separate ids, from the GenreLite object lists below.
                    cvt.RequireGenres=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.RequireGenres.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeGenres: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    cvt.ExcludeGenres=new System.Collections.Generic.List<string>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        string v = RemotingUtils.ReadString(r,ref pos);
                        cvt.ExcludeGenres.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireGenreObjects: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Genre objects are nested values read through the context. They fill
                    // RequireGenreObjects and never touch the string-based RequireGenres.
                    cvt.RequireGenreObjects=new System.Collections.Generic.List<Zalsabex.Broker.Api.GenreLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.GenreLite v = (Zalsabex.Broker.Api.GenreLite) _cx.GetObject(r,ref pos);
                        cvt.RequireGenreObjects.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeGenreObjects: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Mirrors RequireGenreObjects, filling the excluded genre object list.
                    cvt.ExcludeGenreObjects=new System.Collections.Generic.List<Zalsabex.Broker.Api.GenreLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.GenreLite v = (Zalsabex.Broker.Api.GenreLite) _cx.GetObject(r,ref pos);
                        cvt.ExcludeGenreObjects.Add(v);
                    }
                }

              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsFavorite: {
              // The favorite and banned flags use the same single-boolean pattern as the earlier
              // Require and Exclude pairs.
              cvt.RequireIsFavorite = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsFavorite: {
              cvt.ExcludeIsFavorite = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsBanned: {
              cvt.RequireIsBanned = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsBanned: {
              cvt.ExcludeIsBanned = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MinYearAlive: {
              // Read through the optional form because Serialize writes these with
              // WriteOptionalInteger, even though it only writes them when they have a value.
              cvt.MinYearAlive = RemotingUtils.ReadOptionalInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MaxYearAlive: {
              // A nullable int read in the optional form. The same applies to every year and
              // album-count bound in this switch.
              cvt.MaxYearAlive = RemotingUtils.ReadOptionalInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MinYearActive: {
              cvt.MinYearActive = RemotingUtils.ReadOptionalInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MaxYearActive: {
              cvt.MaxYearActive = RemotingUtils.ReadOptionalInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireHasGenres: {
              // RequireHasGenres and ExcludeHasGenres are plain flags. They are read independently
              // of any genre lists received earlier in the loop.
              cvt.RequireHasGenres = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeHasGenres: {
              cvt.ExcludeHasGenres = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MinAlbumCount: {
              // Album count bounds use the same optional integer form as the year bounds.
              cvt.MinAlbumCount = RemotingUtils.ReadOptionalInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MaxAlbumCount: {
              cvt.MaxAlbumCount = RemotingUtils.ReadOptionalInteger(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsExportSupported: {
              // The export-supported flags, for performers and for composers, follow the same
              // single-boolean pattern.
              cvt.RequireIsExportSupported = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsExportSupported: {
              cvt.ExcludeIsExportSupported = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsComposerExportSupported: {
              cvt.RequireIsComposerExportSupported = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsComposerExportSupported: {
              cvt.ExcludeIsComposerExportSupported = RemotingUtils.ReadBoolean(r,ref pos);
              break;
            }
            case (int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.SimilarToPerformers: {

                {
                    RemotingUtils.ReadInteger(r,ref pos);
                    int length = RemotingUtils.ReadInteger(r,ref pos);
                    // Similar performers are nested PerformerLite objects, read through the
                    // context with the same prefix and count layout as the tag lists.
                    cvt.SimilarToPerformers=new System.Collections.Generic.List<Zalsabex.Broker.Api.PerformerLite>(Capacity(length,r,pos));
                    for (int i=0; i < length; i++) {
                        Zalsabex.Broker.Api.PerformerLite v = (Zalsabex.Broker.Api.PerformerLite) _cx.GetObject(r,ref pos);
                        cvt.SimilarToPerformers.Add(v);
                    }
                }

              break;
            }
              // Ids the mapping knows but this type has no case for are skipped by the mapping
              // itself. This lets a peer with extra properties still be read, provided p.Skip
              // consumes exactly that property's bytes.
              default: {
                // This is the only path that accepts a mapped id this switch does not name.
                // Everything then depends on p.Skip leaving pos at the next property id.
                p.Skip(r,ref pos);
                break;
              }
            }
        }
    }

    /// <summary>
    /// Writes each property as its id followed by its value, and ends with id 0. A property is
    /// written only when it differs from its default: bools only when true, references and nullable
    /// ints only when not null, and modes only when not the zero mode. The reader therefore sees nothing
    /// for defaults, and the fields keep the values of a freshly created object. Changing a type's
    /// default would silently change what an omitted property means.
    /// </summary>
    public void Serialize(object obj,Stream stream) {
        // The cast throws InvalidCastException for any other type before anything is written. Ids
        // written below are this build's PropertyIds values, which the reading side translates
        // through its props table. Because every value is tagged with its id, the order of the
        // blocks below shapes only the bytes, not what Populate rebuilds.
        var cvt = (Zalsabex.Broker.Api.PerformerQueryCriteria)obj;

        // Ordering is written only when set. An omitted Ordering leaves the reader's object with
        // whatever it held before Populate ran.
        if (cvt.Ordering != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.Ordering,stream);
            // Nested values are written by the context in the same form GetObject reads on the
            // other side.
            _cx.PutObject(cvt.Ordering,stream,false);
        }

        // A non-null empty list is still written, with count 0, so the receiver gets an empty list
        // rather than no value.
        if (cvt.LanguagePreferences != null) {
            // The id goes out before the length prefix, so the reader can resolve the property
            // before it reaches any list bytes.
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.LanguagePreferences,stream);

            {
                // BeginLengthPrefix returns a position that EndLengthPrefix later uses to fill in
                // the byte length of everything written between the two calls. The pair must
                // enclose the count and all the elements, or a reader that skips by length lands
                // in the wrong place.
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                // The count is written before the elements because Populate reads it first and
                // then reads exactly that many elements.
                RemotingUtils.WriteInteger(cvt.LanguagePreferences.Count,stream);
                // Elements are written in the list's enumeration order, and Populate appends them
                // in that same order.
                foreach (var v in cvt.LanguagePreferences) {
                    RemotingUtils.WriteString(v,stream);
                }
                // Must be called exactly once for each BeginLengthPrefix, using the value that
                // call returned. Every list block in this method opens and closes its own prefix
                // before the next property id is written.
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // A null string is omitted entirely. An empty string is non-null and is still written.
        if (cvt.UiLanguage != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.UiLanguage,stream);
            RemotingUtils.WriteString(cvt.UiLanguage,stream);
        }
        // False is the default and is never sent, so a receiver cannot tell an explicit false from
        // an omitted flag.
        if (cvt.IncludeHidden) {
            // Inside this branch the value passed to WriteBoolean is always true. The boolean is
            // still written so the reader can consume it with ReadBoolean like any other flag.
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.IncludeHidden,stream);
            RemotingUtils.WriteBoolean(cvt.IncludeHidden,stream);
        }
        if (cvt.IncludeInterestingComposers) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.IncludeInterestingComposers,stream);
            RemotingUtils.WriteBoolean(cvt.IncludeInterestingComposers,stream);
        }
        if (cvt.IncludeUninterestingComposers) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.IncludeUninterestingComposers,stream);
            RemotingUtils.WriteBoolean(cvt.IncludeUninterestingComposers,stream);
        }
        // The classical-composer Require and Exclude flags are written independently. Both can go
        // out in the same stream if both are true.
        if (cvt.RequireIsClassicalComposer) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsClassicalComposer,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsClassicalComposer,stream);
        }
        if (cvt.ExcludeIsClassicalComposer) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsClassicalComposer,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsClassicalComposer,stream);
        }
        if (cvt.RequiresMissingItems) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequiresMissingItems,stream);
            RemotingUtils.WriteBoolean(cvt.RequiresMissingItems,stream);
        }
        // Substring and TextFilter each have their own null test and their own id, so either can
        // be sent without the other.
        if (cvt.Substring != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.Substring,stream);
            RemotingUtils.WriteString(cvt.Substring,stream);
        }
        if (cvt.TextFilter != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.TextFilter,stream);
            RemotingUtils.WriteString(cvt.TextFilter,stream);
        }
        // The main-performer, composer and conductor flags that follow all use the true-only
        // pattern explained above.
        if (cvt.RequireIsMainPerformer) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsMainPerformer,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsMainPerformer,stream);
        }
        if (cvt.ExcludeIsMainPerformer) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsMainPerformer,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsMainPerformer,stream);
        }
        if (cvt.RequireIsComposer) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsComposer,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsComposer,stream);
        }
        if (cvt.ExcludeIsComposer) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsComposer,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsComposer,stream);
        }
        if (cvt.RequireIsConductor) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsConductor,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsConductor,stream);
        }
        if (cvt.ExcludeIsConductor) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsConductor,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsConductor,stream);
        }

        // Tag lists are written as nested objects through the context. The third argument is false
        // for every PutObject call in this file.
        if (cvt.RequirePerformerTags != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequirePerformerTags,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequirePerformerTags.Count,stream);
                foreach (var v in cvt.RequirePerformerTags) {
                    // Each tag is handed to the context as is, with no null check on v, so how a
                    // null element is handled is up to PutObject.
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // Same write pattern as RequirePerformerTags, under the ExcludePerformerTags id.
        if (cvt.ExcludePerformerTags != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludePerformerTags,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludePerformerTags.Count,stream);
                foreach (var v in cvt.ExcludePerformerTags) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // Composer tag lists use the same TagLite layout as the performer tag lists.
        if (cvt.RequireComposerTags != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireComposerTags,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireComposerTags.Count,stream);
                foreach (var v in cvt.RequireComposerTags) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeComposerTags != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeComposerTags,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeComposerTags.Count,stream);
                foreach (var v in cvt.ExcludeComposerTags) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // Locations are nested objects, so the byte length recorded by the prefix covers the full
        // size of every location the context writes.
        if (cvt.RequireLocations != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireLocations,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireLocations.Count,stream);
                foreach (var v in cvt.RequireLocations) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeLocations != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeLocations,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeLocations.Count,stream);
                foreach (var v in cvt.ExcludeLocations) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // Performer type lists carry enum values rather than objects, so the elements are written
        // directly as integers and not through the context.
        if (cvt.RequireTypes != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireTypes,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireTypes.Count,stream);
                foreach (var v in cvt.RequireTypes) {
                    // Enum elements go out as their integer values. Renumbering PerformerType
                    // would change what an existing peer reads.
                    RemotingUtils.WriteInteger((int)v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // Written like RequireTypes. Populate reads the two lists back into separate properties.
        if (cvt.ExcludeTypes != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeTypes,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeTypes.Count,stream);
                foreach (var v in cvt.ExcludeTypes) {
                    RemotingUtils.WriteInteger((int)v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // The zero mode is the omitted default. Populate leaves the field untouched when the id is
        // absent, so the zero mode must remain the value a new object starts with.
        if (cvt.BirthPlacesMode != default(Zalsabex.Broker.Api.CriteriaMode)) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.BirthPlacesMode,stream);
            // Writes the enum's underlying integer. Populate casts that integer straight back to
            // CriteriaMode.
            RemotingUtils.WriteInteger((int)cvt.BirthPlacesMode,stream);
        }
        // Birth places are written as plain strings in the shared list layout.
        if (cvt.RequireBirthPlaces != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireBirthPlaces,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireBirthPlaces.Count,stream);
                foreach (var v in cvt.RequireBirthPlaces) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeBirthPlaces != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeBirthPlaces,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeBirthPlaces.Count,stream);
                foreach (var v in cvt.ExcludeBirthPlaces) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // Same zero-mode omission as BirthPlacesMode. A DeathPlacesMode at its default produces no
        // bytes at all.
        if (cvt.DeathPlacesMode != default(Zalsabex.Broker.Api.CriteriaMode)) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.DeathPlacesMode,stream);
            RemotingUtils.WriteInteger((int)cvt.DeathPlacesMode,stream);
        }
        if (cvt.RequireDeathPlaces != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireDeathPlaces,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireDeathPlaces.Count,stream);
                foreach (var v in cvt.RequireDeathPlaces) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeDeathPlaces != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeDeathPlaces,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeDeathPlaces.Count,stream);
                foreach (var v in cvt.ExcludeDeathPlaces) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // The countries mode is sent only when it is not the zero mode, matching the other mode
        // properties.
        if (cvt.CountriesMode != default(Zalsabex.Broker.Api.CriteriaMode)) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.CountriesMode,stream);
            RemotingUtils.WriteInteger((int)cvt.CountriesMode,stream);
        }
        // Country lists are written as strings, in the same layout Populate reads for
        // RequireCountries.
        if (cvt.RequireCountries != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireCountries,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireCountries.Count,stream);
                foreach (var v in cvt.RequireCountries) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeCountries != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeCountries,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeCountries.Count,stream);
                foreach (var v in cvt.ExcludeCountries) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // The periods mode follows the same omit-when-zero rule.
        if (cvt.PeriodsMode != default(Zalsabex.Broker.Api.CriteriaMode)) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.PeriodsMode,stream);
            RemotingUtils.WriteInteger((int)cvt.PeriodsMode,stream);
        }
        // Period lists are strings written in the shared prefix, count and elements layout.
        if (cvt.RequirePeriods != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequirePeriods,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequirePeriods.Count,stream);
                foreach (var v in cvt.RequirePeriods) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludePeriods != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludePeriods,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludePeriods.Count,stream);
                foreach (var v in cvt.ExcludePeriods) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // The genres mode is omitted when zero, like the other mode properties.
        if (cvt.GenresMode != default(Zalsabex.Broker.Api.CriteriaMode)) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.GenresMode,stream);
            RemotingUtils.WriteInteger((int)cvt.GenresMode,stream);
        }
        // The string genre lists are written independently of the GenreLite object lists further
        // down. A sender can set either form, both, or neither.
        if (cvt.RequireGenres != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireGenres,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireGenres.Count,stream);
                foreach (var v in cvt.RequireGenres) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeGenres != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeGenres,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeGenres.Count,stream);
                foreach (var v in cvt.ExcludeGenres) {
                    RemotingUtils.WriteString(v,stream);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        // Genre objects go through the context like tags and locations, each inside this list's
        // length prefix.
        if (cvt.RequireGenreObjects != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireGenreObjects,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.RequireGenreObjects.Count,stream);
                foreach (var v in cvt.RequireGenreObjects) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }

        if (cvt.ExcludeGenreObjects != null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeGenreObjects,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.ExcludeGenreObjects.Count,stream);
                foreach (var v in cvt.ExcludeGenreObjects) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // Favorite and banned flags are sent only when true, like every other boolean in this
        // method.
        if (cvt.RequireIsFavorite) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsFavorite,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsFavorite,stream);
        }
        if (cvt.ExcludeIsFavorite) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsFavorite,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsFavorite,stream);
        }
        if (cvt.RequireIsBanned) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsBanned,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsBanned,stream);
        }
        if (cvt.ExcludeIsBanned) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsBanned,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsBanned,stream);
        }
        // Comparing against (int?)null writes the bound only when it has a value. A null bound is
        // sent as nothing at all, not as an explicit empty optional.
        if (cvt.MinYearAlive != (int?)null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MinYearAlive,stream);
            // The value is known to be non-null here, so the optional encoding always carries a
            // value on this path.
            RemotingUtils.WriteOptionalInteger(cvt.MinYearAlive,stream);
        }
        if (cvt.MaxYearAlive != (int?)null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MaxYearAlive,stream);
            RemotingUtils.WriteOptionalInteger(cvt.MaxYearAlive,stream);
        }
        if (cvt.MinYearActive != (int?)null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MinYearActive,stream);
            RemotingUtils.WriteOptionalInteger(cvt.MinYearActive,stream);
        }
        if (cvt.MaxYearActive != (int?)null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MaxYearActive,stream);
            RemotingUtils.WriteOptionalInteger(cvt.MaxYearActive,stream);
        }
        if (cvt.RequireHasGenres) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireHasGenres,stream);
            RemotingUtils.WriteBoolean(cvt.RequireHasGenres,stream);
        }
        if (cvt.ExcludeHasGenres) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeHasGenres,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeHasGenres,stream);
        }
        // Album count bounds follow the same rule as the year bounds: a null bound is simply not
        // written.
        if (cvt.MinAlbumCount != (int?)null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MinAlbumCount,stream);
            RemotingUtils.WriteOptionalInteger(cvt.MinAlbumCount,stream);
        }
        if (cvt.MaxAlbumCount != (int?)null) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.MaxAlbumCount,stream);
            RemotingUtils.WriteOptionalInteger(cvt.MaxAlbumCount,stream);
        }
        // The four export-supported flags are each written independently, only when true.
        if (cvt.RequireIsExportSupported) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsExportSupported,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsExportSupported,stream);
        }
        if (cvt.ExcludeIsExportSupported) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsExportSupported,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsExportSupported,stream);
        }
        if (cvt.RequireIsComposerExportSupported) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.RequireIsComposerExportSupported,stream);
            RemotingUtils.WriteBoolean(cvt.RequireIsComposerExportSupported,stream);
        }
        if (cvt.ExcludeIsComposerExportSupported) {
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.ExcludeIsComposerExportSupported,stream);
            RemotingUtils.WriteBoolean(cvt.ExcludeIsComposerExportSupported,stream);
        }

        // Similar performers are written as nested objects inside a length-prefixed list, in the
        // same layout as the tag and genre object lists.
        if (cvt.SimilarToPerformers != null) {
            // Written last among the properties, just before the id 0 terminator.
            RemotingUtils.WriteFlexInt((int)Zalsabex.Broker.Api.PerformerQueryCriteria.PropertyIds.SimilarToPerformers,stream);

            {
                int prefix = RemotingUtils.BeginLengthPrefix(stream);
                RemotingUtils.WriteInteger(cvt.SimilarToPerformers.Count,stream);
                foreach (var v in cvt.SimilarToPerformers) {
                    _cx.PutObject(v,stream,false);
                }
                RemotingUtils.EndLengthPrefix(stream,prefix);
            }

        }
        // Id 0 ends the property list and is what stops the read loop in Populate. Without it, the
        // reader runs into whatever follows in the stream.
        RemotingUtils.WriteFlexInt(0,stream);
    }

    /// <summary>
    /// Criteria hold no server-side binding, so there is nothing to attach.
    /// </summary>
    public void Bind(object obj) {
    }

    /// <summary>
    /// There is nothing to detach, which mirrors Bind.
    /// </summary>
    public void Unbind(object obj) {
    }

        /// <summary>
        /// This type exposes no remote methods, so every call is answered with NotSupported through
        /// the callback rather than by throwing.
        /// </summary>
        public void Call(object obj,int methodid,byte[] args,ref int pos,ResultCallback<byte[]> cb_result) {
          // Only the status reaches the callback. args is not read and pos is not moved, so a
          // caller reading further arguments from the same buffer would find pos where it was
          // before the call.
          cb_result(Status.NotSupported);
        }


}
#pragma warning restore 1591
