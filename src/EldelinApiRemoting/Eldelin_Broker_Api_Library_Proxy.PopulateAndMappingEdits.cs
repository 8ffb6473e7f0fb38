/*
 * Keeps a local copy of a remote Library object's properties and forwards Library calls to the
 * remote side. Populate walks the byte array r from pos, reading a property index, finding its
 * PropertyMapping and storing the decoded value in the matching backing field, until an index of 0
 * ends the batch. When initial is false, Populate calls WriteBarrier(false) and Reset() before
 * reading and raises the Changed event once at the end. The Changed event adds and removes
 * handlers under Eldelin_Broker_Api_Library_ChangedEvent, the same key Populate fires. Edit,
 * GetGenreMappingEditInfo, EditGenreMappings, GetPerformerMappingEditInfo and
 * EditPerformerMappings each queue work with Post and send a numbered call for _oid through
 * CallMethod. When a callback is given, each posts the result to the clientcx context handed to
 * Post's lambda, while NotifyEvent throws for every event id.
 */
using System;
using System.IO;
using Eldelin.Concurrency;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

#pragma warning disable 108, 1591

public partial class Eldelin_Broker_Api_Library_Proxy : SharedObject<Eldelin_Broker_Api_Library_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.Library
{
    /// <summary>
    /// Decodes one batch of property values, and initial tells the first fill apart from later
    /// updates. pos is passed by ref and each reader advances it, so on return it sits just past
    /// the terminating zero index, and the caller can keep reading r from there.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // Only later updates run WriteBarrier(false) and Reset() before any field is overwritten.
        // The initial fill skips both, and the same flag decides at the end whether Changed fires.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        int idx;
        // The batch is a run of index/value pairs closed by an index of 0, so 0 never names a
        // property and props[0] is never read. Example: if the indices read are 5 and then 0, only
        // props[5] is applied and the loop stops. An index outside props, negative or too large,
        // throws IndexOutOfRangeException, and fields written earlier in the batch keep their new
        // values.
        while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire index is not the field number: props maps it to a PropertyMapping whose
            // LocalId picks the case below. If props[5].LocalId is 10, the value read next goes
            // into the trackcount field.
            PropertyMapping prop = props[idx];
            // Each case must consume exactly the bytes of its own value, because the next index is
            // read from wherever pos is left. A case that reads the wrong type for its property
            // shifts every later read in this batch.
            switch (prop.LocalId) {
            case 1: // broker
                // Object-valued properties come from _cx.GetObject and are cast to their interface
                // type. An object of another type makes the cast throw InvalidCastException, while
                // a null reference passes the cast unchanged.
                _backing__Eldelin_Broker_Api_Library_broker = (Zalsabex.Broker.Api.Broker) _cx.GetObject(r, ref pos);
                break;
            case 2: // playlists
                _backing__Eldelin_Broker_Api_Library_playlists = (Zalsabex.Broker.Api.Playlists) _cx.GetObject(r, ref pos);
                break;
            case 3: // firstrun
                // Like every case, this replaces the field's old value outright rather than
                // merging with it. A property that is absent from the batch is not touched by this
                // loop.
                _backing__Eldelin_Broker_Api_Library_firstrun = RemotingUtils.ReadDateTime(r, ref pos);
                break;
            case 4: // albumcount
                // Counts are plain integers from ReadInteger. Nothing here checks their range, so
                // a negative number is stored as it is read.
                _backing__Eldelin_Broker_Api_Library_albumcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 5: // performercount
                _backing__Eldelin_Broker_Api_Library_performercount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 6: // mainperformercount
                _backing__Eldelin_Broker_Api_Library_mainperformercount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 7: // mainperformercountincludinghidden
                _backing__Eldelin_Broker_Api_Library_mainperformercountincludinghidden = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 8: // composercount
                _backing__Eldelin_Broker_Api_Library_composercount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 9: // classicalcomposercount
                _backing__Eldelin_Broker_Api_Library_classicalcomposercount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 10: // trackcount
                _backing__Eldelin_Broker_Api_Library_trackcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 11: // workcount
                _backing__Eldelin_Broker_Api_Library_workcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 12: // classicalworkcount
                _backing__Eldelin_Broker_Api_Library_classicalworkcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 13: // performancecount
                _backing__Eldelin_Broker_Api_Library_performancecount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 14: // duplicatealbumcount
                _backing__Eldelin_Broker_Api_Library_duplicatealbumcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 15: // hiddentrackcount
                _backing__Eldelin_Broker_Api_Library_hiddentrackcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 16: // hiddenalbumcount
                _backing__Eldelin_Broker_Api_Library_hiddenalbumcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 17: // hiddenworkcount
                _backing__Eldelin_Broker_Api_Library_hiddenworkcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 18: // tracksindatabase
                _backing__Eldelin_Broker_Api_Library_tracksindatabase = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 19: // isstreamingcontentpreferencessupported
                // Capability flags such as this one use ReadBoolean. Each flag has its own case,
                // so changing the wire type of one flag means editing only that case.
                _backing__Eldelin_Broker_Api_Library_isstreamingcontentpreferencessupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 20: // isstreamingcontentpreferencessupportedv2
                _backing__Eldelin_Broker_Api_Library_isstreamingcontentpreferencessupportedv2 = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 21: // contentpreferencesstring
                // The string is stored exactly as ReadString returns it, and this loop adds no
                // check on it.
                _backing__Eldelin_Broker_Api_Library_contentpreferencesstring = RemotingUtils.ReadString(r, ref pos);
                break;
            case 22: // preferredstreamingservice
                // If the optional read yields null, the nullable cast keeps it null, so the field
                // can hold "no value" instead of a default enum member. A present number converts
                // to MediaSource without any check that it names a declared member.
                _backing__Eldelin_Broker_Api_Library_preferredstreamingservice = (Zalsabex.Broker.Api.MediaSource?)RemotingUtils.ReadOptionalInteger(r, ref pos);
                break;
            case 23: // prefereditedversions
                _backing__Eldelin_Broker_Api_Library_prefereditedversions = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                break;
            case 24: // mqapreference
                _backing__Eldelin_Broker_Api_Library_mqapreference = RemotingUtils.ReadString(r, ref pos);
                break;
            case 25: // loggedinstreamingservices
                {
                    // pre-populate collection if it is known to have elements to decrease reallocation as it grows
                    int unused1 = RemotingUtils.ReadInteger(r, ref pos);
                    // The element count sizes the list's initial capacity. A count of 0 gives an
                    // empty list rather than null, and a negative count makes the List constructor
                    // throw ArgumentOutOfRangeException.
                    int _element_count = RemotingUtils.ReadInteger(r, ref pos);
                    System.Collections.Generic.List<Zalsabex.Broker.Api.MediaSource> _collection = new System.Collections.Generic.List<Zalsabex.Broker.Api.MediaSource>(_element_count);
                    for (int collidx = 0; collidx < _element_count; ++collidx)
                    {
                        // Each element is an integer cast to MediaSource, and C# does not check
                        // that the number matches a declared member, so unknown values pass
                        // through as bare numbers. Example: a count of 2 followed by 3 and 7
                        // yields a list holding (MediaSource)3 and (MediaSource)7.
                        Zalsabex.Broker.Api.MediaSource val = (Zalsabex.Broker.Api.MediaSource) RemotingUtils.ReadInteger(r, ref pos);
                        _collection.Add(val);
                    }
                    // The field is pointed at the newly built list, so the new contents replace
                    // the old list wholesale. Anyone still holding the previous list keeps seeing
                    // its old elements, because that list is never modified here.
                    _backing__Eldelin_Broker_Api_Library_loggedinstreamingservices = _collection;
                }
                break;
            case 26: // islocalizednamesenabled
                _backing__Eldelin_Broker_Api_Library_islocalizednamesenabled = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 27: // islocalizedcontentsourcesenabled
                _backing__Eldelin_Broker_Api_Library_islocalizedcontentsourcesenabled = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 28: // supportedmetadatalanguages
                // DataList properties are read through GetObject, like broker and playlists, and
                // are cast to their element-specific DataList type. A mismatched type throws
                // InvalidCastException at this cast.
                _backing__Eldelin_Broker_Api_Library_supportedmetadatalanguages = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MetadataLanguage>) _cx.GetObject(r, ref pos);
                break;
            case 29: // supportedmetadatacontentsources
                _backing__Eldelin_Broker_Api_Library_supportedmetadatacontentsources = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.MetadataContentSource>) _cx.GetObject(r, ref pos);
                break;
            case 30: // supportsgetgenrelites
                _backing__Eldelin_Broker_Api_Library_supportsgetgenrelites = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 31: // creditcount
                _backing__Eldelin_Broker_Api_Library_creditcount = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 32: // albumswithextendedmetadata
                _backing__Eldelin_Broker_Api_Library_albumswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 33: // trackswithextendedmetadata
                _backing__Eldelin_Broker_Api_Library_trackswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 34: // mainperformerswithextendedmetadata
                _backing__Eldelin_Broker_Api_Library_mainperformerswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 35: // performerswithextendedmetadata
                _backing__Eldelin_Broker_Api_Library_performerswithextendedmetadata = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 36: // albumswithcovers
                _backing__Eldelin_Broker_Api_Library_albumswithcovers = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 37: // mainperformerswithimages
                _backing__Eldelin_Broker_Api_Library_mainperformerswithimages = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 38: // performerswithimages
                _backing__Eldelin_Broker_Api_Library_performerswithimages = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 39: // trackswithlyrics
                _backing__Eldelin_Broker_Api_Library_trackswithlyrics = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 40: // albumswithreview
                _backing__Eldelin_Broker_Api_Library_albumswithreview = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 41: // mainperformerswithbiography
                _backing__Eldelin_Broker_Api_Library_mainperformerswithbiography = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 42: // performerswithbiography
                _backing__Eldelin_Broker_Api_Library_performerswithbiography = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 43: // tracksidentified
                _backing__Eldelin_Broker_Api_Library_tracksidentified = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 44: // tracksfailedtoidentify
                _backing__Eldelin_Broker_Api_Library_tracksfailedtoidentify = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 45: // tracksawaitingidentification
                _backing__Eldelin_Broker_Api_Library_tracksawaitingidentification = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 46: // tracksanalyzed
                _backing__Eldelin_Broker_Api_Library_tracksanalyzed = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 47: // tracksawaitinganalysis
                _backing__Eldelin_Broker_Api_Library_tracksawaitinganalysis = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 48: // supportsdumptoexcel2
                _backing__Eldelin_Broker_Api_Library_supportsdumptoexcel2 = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 49: // supportsglobalbans
                _backing__Eldelin_Broker_Api_Library_supportsglobalbans = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 50: // supportslistenlater
                _backing__Eldelin_Broker_Api_Library_supportslistenlater = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 51: // supportsfilesearch
                _backing__Eldelin_Broker_Api_Library_supportsfilesearch = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 52: // supportslayeredgenres
                _backing__Eldelin_Broker_Api_Library_supportslayeredgenres = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 53: // issettingssupported
                _backing__Eldelin_Broker_Api_Library_issettingssupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 54: // isskippedfilessupported
                _backing__Eldelin_Broker_Api_Library_isskippedfilessupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 55: // supportssetmainimage
                _backing__Eldelin_Broker_Api_Library_supportssetmainimage = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 56: // supportsgetrecents
                _backing__Eldelin_Broker_Api_Library_supportsgetrecents = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 57: // supportsgetrecentsv2
                _backing__Eldelin_Broker_Api_Library_supportsgetrecentsv2 = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 58: // supportsgetprofilelistening
                _backing__Eldelin_Broker_Api_Library_supportsgetprofilelistening = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 59: // supportsgetprofilestats
                _backing__Eldelin_Broker_Api_Library_supportsgetprofilestats = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 60: // toplevelgenrenames
                // The element type here is String, unlike the two other DataList cases, so the
                // cast must match that exact generic type.
                _backing__Eldelin_Broker_Api_Library_toplevelgenrenames = (Zalsabex.Broker.Api.DataList<String>) _cx.GetObject(r, ref pos);
                break;
            case 61: // supportsaddrecentsearch
                _backing__Eldelin_Broker_Api_Library_supportsaddrecentsearch = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 62: // isfolderbrowsersupported
                _backing__Eldelin_Broker_Api_Library_isfolderbrowsersupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 63: // supportsgetnewreleasesforyou
                _backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyou = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 64: // supportsgetnewreleasesforyoulocalized
                _backing__Eldelin_Broker_Api_Library_supportsgetnewreleasesforyoulocalized = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 65: // supportsoneboxfeaturedcoveredperformer
                _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcoveredperformer = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 66: // supportsoneboxfeaturedcollaboration
                _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedcollaboration = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 67: // supportsoneboxgenresforyou
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenresforyou = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 68: // supportsoneboxtopperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxtopperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 69: // supportsoneboxfeaturedperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxfeaturedperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 70: // supportsoneboxrecommendedperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxrecommendedperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 71: // supportsoneboxheydayalbums
                _backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbums = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 72: // supportsoneboxheydayalbumslocalized
                _backing__Eldelin_Broker_Api_Library_supportsoneboxheydayalbumslocalized = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 73: // supportsoneboxsimilarperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 74: // supportsoneboxsimilarcomposers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilarcomposers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 75: // supportsoneboxalbumsimilarperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumsimilarperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 76: // supportsoneboxperformernewreleases
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformernewreleases = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 77: // supportsoneboxperformerrecommendedalbums
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerrecommendedalbums = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 78: // supportsoneboxcomposertopperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 79: // supportsoneboxcomposertopconductors
                _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopconductors = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 80: // supportsoneboxcomposertopensembles
                _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopensembles = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 81: // supportsoneboxcomposertopworks
                _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopworks = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 82: // supportsoneboxcomposertopperformances
                _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposertopperformances = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 83: // supportsoneboxcomposerworksbyform
                _backing__Eldelin_Broker_Api_Library_supportsoneboxcomposerworksbyform = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 84: // supportsoneboxperformeralsofrom
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofrom = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 85: // supportsoneboxperformeralsofromlocalized
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformeralsofromlocalized = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 86: // supportsoneboxperformerfeaturedcoveredperformer
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcoveredperformer = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 87: // supportsoneboxperformerfeaturedcollaboration
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformerfeaturedcollaboration = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 88: // supportsoneboxperformernotablebandmembers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformernotablebandmembers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 89: // supportsoneboxperformertoptracks
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracks = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 90: // supportsoneboxperformertoptracksv2
                _backing__Eldelin_Broker_Api_Library_supportsoneboxperformertoptracksv2 = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 91: // supportsoneboxsimilaralbums
                _backing__Eldelin_Broker_Api_Library_supportsoneboxsimilaralbums = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 92: // supportsoneboxtimelinealbums
                _backing__Eldelin_Broker_Api_Library_supportsoneboxtimelinealbums = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 93: // supportsoneboxalbummorefromartist
                _backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromartist = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 94: // supportsoneboxmorefromdaterange
                _backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromdaterange = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 95: // supportsoneboxalbumnewreleases
                _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnewreleases = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 96: // supportsoneboxalbummorefromcollaborators
                _backing__Eldelin_Broker_Api_Library_supportsoneboxalbummorefromcollaborators = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 97: // supportsoneboxmorefromgenre
                _backing__Eldelin_Broker_Api_Library_supportsoneboxmorefromgenre = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 98: // supportsoneboxalbumnotablecontributors
                _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumnotablecontributors = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 99: // supportsoneboxalbumrecommendedforyou
                _backing__Eldelin_Broker_Api_Library_supportsoneboxalbumrecommendedforyou = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 100: // supportsoneboxworktopconductors
                _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopconductors = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 101: // supportsoneboxworktopensembles
                _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopensembles = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 102: // supportsoneboxworktopperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxworktopperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 103: // supportsoneboxworkmoreform
                _backing__Eldelin_Broker_Api_Library_supportsoneboxworkmoreform = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 104: // supportsoneboxworktoptracks
                _backing__Eldelin_Broker_Api_Library_supportsoneboxworktoptracks = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 105: // supportsoneboxgenretopperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 106: // supportsoneboxgenretopalbums
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopalbums = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 107: // supportsoneboxgenretoptracks
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretoptracks = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 108: // supportsoneboxgenretopworks
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopworks = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 109: // supportsoneboxgenretopcomposers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenretopcomposers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 110: // supportsoneboxgenrenewreleases
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleases = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 111: // supportsoneboxgenrenewreleaseslocalized
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrenewreleaseslocalized = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 112: // supportsoneboxgenrerecommendedalbums
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedalbums = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 113: // supportsoneboxgenrerecommendedperformers
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenrerecommendedperformers = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 114: // supportsoneboxgenreworksbyform
                _backing__Eldelin_Broker_Api_Library_supportsoneboxgenreworksbyform = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 115: // supportsmixes
                _backing__Eldelin_Broker_Api_Library_supportsmixes = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 116: // supportsdailypicks
                _backing__Eldelin_Broker_Api_Library_supportsdailypicks = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 117: // supportsrooneditorialplaylists
                _backing__Eldelin_Broker_Api_Library_supportsrooneditorialplaylists = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 118: // supportsgetalbumeditinfov2
                _backing__Eldelin_Broker_Api_Library_supportsgetalbumeditinfov2 = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 119: // supportsgetperformereditinfov2
                _backing__Eldelin_Broker_Api_Library_supportsgetperformereditinfov2 = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 120: // isgenremappingsupported
                _backing__Eldelin_Broker_Api_Library_isgenremappingsupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 121: // isperformermappingsupported
                _backing__Eldelin_Broker_Api_Library_isperformermappingsupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 122: // isworkmappingsupported
                _backing__Eldelin_Broker_Api_Library_isworkmappingsupported = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 123: // supportsvirtualhistoryquery
                _backing__Eldelin_Broker_Api_Library_supportsvirtualhistoryquery = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            // A LocalId with no case here is passed to prop.Skip, so its value's bytes are
            // consumed, pos stays aligned and the remaining pairs in the batch still decode.
            default:
                prop.Skip(r, ref pos);
                break;
            }
        }
        // Changed fires once per non-initial batch, after every pair has been applied, so handlers
        // see all the batch's values together, and each handler receives this proxy as its Library
        // argument. The initial fill raises nothing. An exception thrown mid-loop skips the event
        // but leaves the fields written so far.
        if (!initial)
            FireEvent<Action<Zalsabex.Broker.Api.Library>>(Eldelin_Broker_Api_Library_ChangedEvent, h => h(this));
    }

    /// <summary>
    /// Every event id falls through to default and throws MissingEventException with the id in its
    /// message, so id 12 gives "unknown event id: 12". r and pos are not read, so pos has not moved
    /// past any event payload when the exception leaves.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid) {
        default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    // Events.

    event Action<Zalsabex.Broker.Api.Library> Zalsabex.Broker.Api.Library.Changed { add { AddHandler<Action<Zalsabex.Broker.Api.Library>>(Eldelin_Broker_Api_Library_ChangedEvent, value); } remove { RemoveHandler<Action<Zalsabex.Broker.Api.Library>>(Eldelin_Broker_Api_Library_ChangedEvent, value); } }

    // Methods.

    void Zalsabex.Broker.Api.Library.Edit(Zalsabex.Broker.Api.LibraryEdit edit, Base.ResultCallback cb_result)
    {
        // The work runs inside Post, whose lambda receives clientcx. The reply is posted back
        // through clientcx, so cb_result runs in that context rather than directly inside the
        // CallMethod callback.
        Post(clientcx => {
                using (MemoryStream edit_str = new MemoryStream()) {
                    // edit is written into a fresh MemoryStream with false as the third argument.
                    // ToArray takes a copy of the bytes, so disposing the stream at the end of the
                    // using block does not affect the array handed to CallMethod.
                    _cx.PutObject(edit, edit_str, false);
                    // Number 449 selects the Edit call for object _oid. The reply bytes are not
                    // decoded, only wrapped in a new Base.Result, so the outcome of the call is
                    // all the caller learns. With a null cb_result the reply is dropped and
                    // nothing is posted.
                    _cx.CallMethod(_oid, 449, edit_str.ToArray(), (Base.Result<byte[]> result) => { if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result))); });
                }
            });
    }

    void Zalsabex.Broker.Api.Library.GetGenreMappingEditInfo(Base.ResultCallback<Zalsabex.Broker.Api.GenreMappingEditInfo> cb_result)
    {
        // This follows the pattern of Edit but has no argument to write, so
        // RemotingClient.EmptyArgs is sent as call 450.
        Post(clientcx => {
                _cx.CallMethod(_oid, 450, RemotingClient.EmptyArgs, (Base.Result<byte[]> result) => {
                    if (cb_result != null) {
                        // The reply is decoded only when cb_result is set, so a call with no
                        // callback never parses the response. The continuation receives the reply
                        // bytes as res and wraps them in a MemoryStream for decoding.
                        result.Continue(res => {
                            using (MemoryStream res_str = new MemoryStream(res)) {
                                // The object is decoded and cast before anything is posted, so
                                // cb_result receives a finished GenreMappingEditInfo and the
                                // stream can be disposed when the using block ends. A reply of
                                // another type throws at the cast, and no result is posted.
                                Zalsabex.Broker.Api.GenreMappingEditInfo res_obj = (Zalsabex.Broker.Api.GenreMappingEditInfo) _cx.GetObject(res_str);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.GenreMappingEditInfo>(res_obj)));
                            }
                        } );
                    }
                } );
            });
    }

    /// <summary>
    /// This mirrors Edit for genre mappings: the GenreMappingEdit is serialized the same way and
    /// sent as call 451, and the callback gets a Base.Result built from the reply.
    /// </summary>
    void Zalsabex.Broker.Api.Library.EditGenreMappings(Zalsabex.Broker.Api.GenreMappingEdit edit, Base.ResultCallback cb_result)
    {
        Post(clientcx => {
                using (MemoryStream edit_str = new MemoryStream()) {
                    _cx.PutObject(edit, edit_str, false);
                    _cx.CallMethod(_oid, 451, edit_str.ToArray(), (Base.Result<byte[]> result) => { if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result))); });
                }
            });
    }

    /// <summary>
    /// This has the same shape as GetGenreMappingEditInfo but uses call 452 and decodes a
    /// PerformerMappingEditInfo. The numbers 449 to 453 tie each method here to its remote
    /// counterpart, so each number must stay paired with its method.
    /// </summary>
    void Zalsabex.Broker.Api.Library.GetPerformerMappingEditInfo(Base.ResultCallback<Zalsabex.Broker.Api.PerformerMappingEditInfo> cb_result)
    {
        Post(clientcx => {
                _cx.CallMethod(_oid, 452, RemotingClient.EmptyArgs, (Base.Result<byte[]> result) => {
                    if (cb_result != null) {
                        result.Continue(res => {
                            using (MemoryStream res_str = new MemoryStream(res)) {
                                // If the decoded object is not a PerformerMappingEditInfo, the
                                // cast throws inside the continuation before clientcx.Post runs,
                                // so cb_result is not called.
                                Zalsabex.Broker.Api.PerformerMappingEditInfo res_obj = (Zalsabex.Broker.Api.PerformerMappingEditInfo) _cx.GetObject(res_str);
                                clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PerformerMappingEditInfo>(res_obj)));
                            }
                        } );
                    }
                } );
            });
    }

    /// <summary>
    /// This serializes the PerformerMappingEdit and sends it as call 453. As with the other edit
    /// calls, cb_result gets a plain Base.Result that carries no decoded payload.
    /// </summary>
    void Zalsabex.Broker.Api.Library.EditPerformerMappings(Zalsabex.Broker.Api.PerformerMappingEdit edit, Base.ResultCallback cb_result)
    {
        Post(clientcx => {
                using (MemoryStream edit_str = new MemoryStream()) {
                    _cx.PutObject(edit, edit_str, false);
                    _cx.CallMethod(_oid, 453, edit_str.ToArray(), (Base.Result<byte[]> result) => { if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result))); });
                }
            });
    }
}
