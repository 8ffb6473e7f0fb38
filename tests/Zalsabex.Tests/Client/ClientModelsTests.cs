using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Base;
using QuameRio;
using Xunit;
using Zalsabex.Broker;
using Zalsabex.Client;
using Zalsabex.Client.Models;
using Zalsabex.Tests.ZendazoRuntime;
using Zendazo;
using Api = Zalsabex.Broker.Api;

namespace Zalsabex.Tests.Client
{
    /// <summary>
    /// The desktop client's models (src/Zalsabex/Client/Models) driven as the screens drive them,
    /// on a client root whose broker answers from the test.
    /// </summary>
    public class ClientModelsTests
    {
        // The models reach the broker and change notices through RootBase.Instance only, so the
        // shell is taken without running its constructor.
        sealed class ClientRoot : RootBase
        {
            ClientRoot() : base(null, null, null, null) { }
        }

        // A broker object answering by member name: a property with its value, a method with the
        // value its function returns.
        public class Answers : DispatchProxy
        {
            internal Dictionary<string, object> Values = new Dictionary<string, object>();

            protected override object Invoke(MethodInfo m, object[] args)
            {
                if (m.Name.StartsWith("get_") && Values.TryGetValue(m.Name[4..], out var value))
                    return value;
                if (Values.TryGetValue(m.Name, out var answer))
                    return ((Func<object[], object>)answer)(args);
                if (m.ReturnType.IsValueType && m.ReturnType != typeof(void))
                    return Activator.CreateInstance(m.ReturnType);
                return null;
            }

            internal static T Create<T>(params (string, object)[] values)
            {
                var o = DispatchProxy.Create<T, Answers>();
                foreach (var (name, value) in values)
                    ((Answers)(object)o).Values[name] = value;
                return o;
            }
        }

        static void WithRoot(Api.Library library, Api.Profile profile, Action test)
        {
            var b = new Broox();
            b.Dir("_global", "scope", b.Scope());
            b.Dir("_global", "code", b.Code(s => { }));
            var cx = new BrooContext(b.Build(), Array.Empty<string>(), typeof(BrooContext).Assembly);
            var account = Answers.Create<Api.Account>();
            var root = (RootBase)RuntimeHelpers.GetUninitializedObject(typeof(ClientRoot));
            typeof(RootBase).GetField("_loadcontext", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(root, new LoadContext(null, null, cx));
            typeof(RootBase).GetField("_broker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(root,
                Answers.Create<Api.Broker>(("Library", library), ("Accounts", Answers.Create<Api.Accounts>(("Account", account)))));
            // The chosen profile, as the account screen leaves it (without its settings file).
            var current = typeof(BrokerAccount).GetField("CurrentProfileProperty", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            current.GetType().GetMethod("Set").Invoke(current, new object[] { account, profile });
            var instance = typeof(RootBase).GetField("__instance", BindingFlags.NonPublic | BindingFlags.Static);
            var before = instance.GetValue(null);
            instance.SetValue(null, root);
            try
            {
                test();
            }
            finally
            {
                instance.SetValue(null, before);
            }
        }

        // Two taps on a performer's favourite: the second reply comes first and ends the pending
        // state, and the first reply, now stale, is let go.
        [Fact]
        public void PerformerFavourite_RepliesInReverseOrder_TheStaleOneIsIgnored()
        {
            var replies = new List<ResultCallback>();
            var library = Answers.Create<Api.Library>(("FavoriteOrBan", (Func<object[], object>)(a => { replies.Add((ResultCallback)a[3]); return null; })));
            var performer = Answers.Create<Api.PerformerLite>(("PerformerId", 7L));
            var statuses = new List<string>();
            WithRoot(library, Answers.Create<Api.Profile>(), () =>
            {
                brooexposure_BROKERPerformerLite.method_set_is_favorite(performer, true, statuses.Add);
                brooexposure_BROKERPerformerLite.method_set_is_favorite(performer, false, statuses.Add);

                replies[1](Status.Success);
                replies[0](Status.Success);
            });
            Assert.Equal(new[] { (string)Status.Success }, statuses);
        }

        static Api.ExtendedTrackInfo TrackInfo(long id, int disc, int number)
        {
            var track = Answers.Create<Api.TrackLite>(("TrackId", id), ("MediaNumber", disc), ("TrackNumber", number));
            return Answers.Create<Api.ExtendedTrackInfo>(("Track", track), ("FileTagsMulti", new List<Tuple<string, string>>()),
                ("UserVisiblePath", $"/music/album/{disc}-{number}.flac"));
        }

        // The albumizer's selection spans two discs: every selected track leaves the session.
        [Fact]
        public void Albumizer_RemovingTracksFromTwoDiscs_RemovesThemAll()
        {
            var infos = new List<Api.ExtendedTrackInfo> { TrackInfo(1, 1, 1), TrackInfo(2, 1, 2), TrackInfo(3, 2, 1), TrackInfo(4, 2, 2) };
            var library = Answers.Create<Api.Library>(("GetExtendedTrackInfo", (Func<object[], object>)(a =>
            {
                ((ResultCallback<IList<Api.ExtendedTrackInfo>>)a[2])(new Result<IList<Api.ExtendedTrackInfo>>(infos));
                return null;
            })));
            WithRoot(library, Answers.Create<Api.Profile>(), () =>
            {
                var session = new AlbumizerSession();
                session.AddTracks(null, new List<Api.TrackBase>(), status => Assert.Equal((string)Status.Success, status));
                Assert.Equal((2, 4), (session.DiscCount, session.TrackCount));

                session.RemoveTracks(new[] { session.Discs[0].Tracks[1], session.Discs[1].Tracks[0] });

                Assert.Equal(new long[] { 1, 4 }, session.Discs.SelectMany(d => d.Tracks).Select(t => t.Info.Track.TrackId));
            });
        }

        // Two folders each hold a disc 1: the albumizer keeps disc 1 for the folder that comes
        // first by name, "Disc 01 - Side A" before "Disc 1 - Side B", and moves the other to disc 2.
        [Fact]
        public void Albumizer_RemovingDuplicates_KeepsDiscOneForTheFirstFolderByName()
        {
            Api.ExtendedTrackInfo InFolder(long id, string folder) => Answers.Create<Api.ExtendedTrackInfo>(
                ("Track", Answers.Create<Api.TrackLite>(("TrackId", id), ("MediaNumber", 1), ("TrackNumber", 1))),
                ("FileTagsMulti", new List<Tuple<string, string>>()), ("UserVisiblePath", folder + "/01.flac"));
            var infos = new List<Api.ExtendedTrackInfo> { InFolder(1, "/music/Disc 1 - Side B"), InFolder(2, "/music/Disc 01 - Side A") };
            var library = Answers.Create<Api.Library>(("GetExtendedTrackInfo", (Func<object[], object>)(a =>
            {
                ((ResultCallback<IList<Api.ExtendedTrackInfo>>)a[2])(new Result<IList<Api.ExtendedTrackInfo>>(infos));
                return null;
            })));
            WithRoot(library, Answers.Create<Api.Profile>(), () =>
            {
                var session = new AlbumizerSession();
                session.AddTracks(null, new List<Api.TrackBase>(), status => Assert.Equal((string)Status.Success, status));

                session.AutoRemoveDuplicates();

                Assert.Equal(new long[] { 2, 1 }, session.Discs.OrderBy(d => d.MediaNumber).SelectMany(d => d.Tracks).Select(t => t.Info.Track.TrackId));
            });
        }

        // A classical album's credits: its composer, the best known one credited there, is shown.
        [Fact]
        public void AlbumCredits_ClassicalAlbum_ShowsItsWellKnownComposer()
        {
            var composer = Answers.Create<Api.PerformerLite>(("Name", "Haydn"), ("ComposerPopularity", (double?)0.9), ("PerformerPopularity", (double?)0.1));
            var quartet = Answers.Create<Api.PerformerLite>(("Name", "Ada Quartet"), ("ComposerPopularity", (double?)0.1), ("PerformerPopularity", (double?)0.8));
            var album = Answers.Create<Api.Album>(("Title", "String Quartets"), ("Genres", new[] { "Classical" }.ToDataList()),
                ("MainPerformers", new[] { quartet }.ToDataList()), ("Tracks", new Api.Track[0].ToDataList()),
                ("Credits", new[] { new Api.Credit(composer, "Composer", Api.CreditType.Composer), new Api.Credit(quartet, "Ensemble", Api.CreditType.Ensemble) }.ToDataList()));

            var summary = new AlbumCreditsSummary(album);

            Assert.Equal(new[] { "Haydn" }, summary.Composers.Select(c => c.Performer.Name));
        }

        sealed class Words : Browser<string, object>
        {
            protected override QueryMethodDelegate QueryMethod => cb => cb(new Result<Api.Query<string>>(new ImmutableQuery<string>(new[] { "a", "b" })));
            protected override object CreateDefaultFocusRequest() => null;
        }

        // Every word selected, then a refresh brings a new view whose words are unselected.
        [Fact]
        public void Browser_RefreshAfterSelectingAll_CountsNoneSelected()
        {
            var words = new Words();
            words.Refresh();
            words.CustomSort = null;
            words.AllSelected = true;

            words.Refresh();
            words.CustomSort = null;

            Assert.Equal((0, false), (words.SelectedCount, words.AllSelected));
        }

        // A shift-click on the first word before any other click: only that word is selected.
        [Fact]
        public void Browser_RangeToggleWithoutAnchor_SelectsOnlyTheClickedWord()
        {
            var words = new Words();
            words.Refresh();
            words.CustomSort = null;

            words.SelectToggle(words[0], true);

            Assert.Equal(new[] { "a" }, words.SelectedItems);
        }

        // A show without a performance date between two dated ones: the year sections still cover
        // all three rows, each year on its own row.
        [Fact]
        public void ZenvenexAlbumSections_ShowWithoutDate_EveryRowInASection()
        {
            Api.AlbumLite Show(NullDate date) => Answers.Create<Api.AlbumLite>(("ShowPerformanceDate", date));
            var browser = new VirtualZenvenexAlbumBrowserGeneric(null, ZenvenexAlbumQueryType.ArtistReleases);
            browser.LoadedItems.Add(Show(new NullDate(2001, 5, 1)));
            browser.LoadedItems.Add(Show(null));
            browser.LoadedItems.Add(Show(new NullDate(1999, 7, 2)));

            var sections = (ListDataSource<DynamicListSection>)brooexposure_VirtualZenvenexAlbumBrowserGeneric.method_get_sections(browser, 0);

            Assert.Equal(new[] { ("2001", 1), ("", 1), ("1999", 1) }, sections.Select(x => (x.Label, x.ItemCount)));
        }

        // An export folder as a share mount hands it over; here it is not attached.
        public interface ExportFolder : Api.FileSystemEntry, Api.IHackAttachedFSEntry { }

        // Two playlists exported together, the first one's item query failing: the group is still
        // queued with the second one's track (and, its folder not attached, fails at once).
        [Fact]
        public void ExportPlaylists_OneItemQueryFails_TheGroupIsStillQueued()
        {
            var track = Answers.Create<Api.TrackLite>(("TrackId", 5L), ("Album", Answers.Create<Api.AlbumLite>()));
            var library = Answers.Create<Api.Library>(("GetTrackExportInfo", (Func<object[], object>)(a =>
            {
                ((ResultCallback<IList<Api.TrackExportInfo>>)a[1])(new List<Api.TrackExportInfo> { new Api.TrackExportInfo { Track = track } });
                return null;
            })));
            var failing = Answers.Create<Api.Playlist>(("SupportsVirtualItemsQueryV2", true), ("VirtualItemsQuery", (Func<object[], object>)(a =>
            {
                ((ResultCallback<Api.VirtualPlaylistItemQuery>)a[3])(Status.NotFound);
                return null;
            })));
            var items = new List<Api.PlaylistItem> { Answers.Create<Api.PlaylistItem>(("Track", track)) };
            var listed = Answers.Create<Api.Playlist>(("GetItems", (Func<object[], object>)(a =>
            {
                ((ResultCallback<Api.Query<Api.PlaylistItem>>)a[0])(new Result<Api.Query<Api.PlaylistItem>>(
                    Answers.Create<Api.Query<Api.PlaylistItem>>(("GetEnumerator", (Func<object[], object>)(_ => items.GetEnumerator())))));
                return null;
            })));
            var folder = Answers.Create<ExportFolder>();
            WithRoot(library, Answers.Create<Api.Profile>(), () =>
            {
                typeof(RootBase).GetField("_localbroker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(RootBase.Instance,
                    Answers.Create<Api.Root>(("DistributedBroker", Answers.Create<Api.DistributedBroker>(("AllRemoteBrokers", new List<Api.RemoteBroker>().ToDataList())))));
                var export = new Export(RootBase.Instance);

                export.ExportPlaylists(new[] { failing, listed }, folder, false);

                Assert.Equal(1, export.GroupsActive.Concat(export.GroupsFailed).Single().TrackCount);
            });
        }

        // Tracks ordered by album artist: the jump takes the typed name, as the query looks names up.
        [Fact]
        public void TrackFocus_OrderedByAlbumArtist_JumpsByName()
        {
            WithRoot(null, Answers.Create<Api.Profile>(), () =>
            {
                var focus = new TrackFocus { property_order = Api.TrackOrdering.AlbumPerformedBy };

                Assert.Equal("string", focus.property_jump_type);
            });
        }
    }
}
