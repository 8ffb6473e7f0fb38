/*
 * Runs real remoting over a loopback TCP pair: a RemotingServerV2 subclass on the accepted socket
 * and a RemotingClientV2 on the connecting one, with types registered on both before Start.
 * Objects are written with PutObject inside the server's Send and Flush, and the client reads the
 * bytes back with GetObject on its context thread, retrying while it doesn't yet know the type or
 * id. Other tests make calls through proxies to DispatchProxy servers, and check the type
 * directory's ids, including by scanning proxy method bodies. Three tests share one lazily built
 * client context; the first builds its own.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Base;
using Eldelin;
using Messaging;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class RemotingRoundTripTests
    {
        /// <summary>
        /// Marker type for the first test's own context and shared state, kept apart from the
        /// RemotingThread that the shared library context uses.
        /// </summary>
        sealed class TestRemotingThread { }

        /// <summary>
        /// A bare server: it ignores dispatched messages and answers every service lookup with
        /// NotFound, so it only writes objects to the wire and answers calls on objects it has
        /// sent.
        /// </summary>
        sealed class Server : RemotingServerV2
        {
            public Server(Socket socket) : base(socket)
            {
                Initialize();
            }

            protected override void OnDispatchMessage(IRequestContext cx, IMessage r)
            {
            }

            protected override void OnGetService(Guid guid, ResultCallback<object> cb_result)
            {
                cb_result(Status.NotFound);
            }
        }

        /// <summary>
        /// Each GetSession call returns a fresh session, so objects put under one session id aren't
        /// found by a later lookup of the same id.
        /// </summary>
        sealed class Sessions : IClientSessionStore
        {
            public IClientSession GetSession(Guid sessionid) => new Session();

            sealed class Session : IClientSession
            {
                readonly ConcurrentDictionary<long, byte[]> _objects = new ConcurrentDictionary<long, byte[]>();
                public bool TryGetObject(long oid, out byte[] data) => _objects.TryGetValue(oid, out data);
                /// <summary>
                /// A second put under the same oid replaces the stored bytes.
                /// </summary>
                public void PutObject(long oid, byte[] data) => _objects[oid] = data;
                public void Dispose() { }
            }
        }

        // Each side describes SkippedFile the way the generated type directory does: both register
        // it, and the server sends its definition to the client ahead of the first value.
        static void _Register(IRemotingContext cx)
        {
            // The descriptor gives SkippedFile id 1 and the Value strategy, and its five
            // properties carry tags 1 to 5 in order, as the directory test below requires of every
            // type.
            cx.RegisterType(new TypeDescriptor(1, RemotingStrategy.Value, TypePersistence.Transient,
                "Zalsabex.Broker.Api.SkippedFile", typeof(SkippedFile),
                MemberDescriptor.EmptyArray, MemberDescriptor.EmptyArray,
                new[]
                {
                    new PropertyDescriptor(1, "ContentLocation", PropertyType.Object),
                    new PropertyDescriptor(2, "Reason", PropertyType.String),
                    new PropertyDescriptor(3, "FileSize", PropertyType.NullableLong),
                    new PropertyDescriptor(4, "CreationTime", PropertyType.NullableDateTime),
                    new PropertyDescriptor(5, "ModificationTime", PropertyType.NullableDateTime),
                },
                new Zalsabex_Broker_Api_SkippedFile_Adapter(cx)));
        }

        [Fact]
        public void ApiObject_WrittenByTheServer_ReadsBackOnTheClient()
        {
            // Port 0 takes a free port; the client connects before AcceptSocket, so the accept
            // returns at once, and the listener is stopped once the single pair exists.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpClient();
            tcp.Connect((IPEndPoint)listener.LocalEndpoint);
            var serversocket = listener.AcceptSocket();
            listener.Stop();

            var context = new RemotingClientContext<TestRemotingThread>();
            // Entry and Exit wrap every piece of work the context runs in a mutation of this
            // test's shared state.
            context.Entry += SharedState<TestRemotingThread>.BeginMutation;
            context.Exit += SharedState<TestRemotingThread>.EndMutation;
            context.Start();

            var server = new Server(serversocket);
            var client = new RemotingClientV2(context, new Sessions(), tcp.Client, null);
            try
            {
                // Both sides register the type before either one starts.
                _Register(server);
                _Register(client);
                server.Start();
                client.Start();

                // FileSize is above int.MaxValue (2,147,483,647), so the nullable long must cross
                // in full; ModificationTime and ContentLocation stay null to check that nulls come
                // back as null.
                var sent = new SkippedFile
                {
                    Reason = "unsupported format",
                    FileSize = 5_000_000_000L,
                    CreationTime = new DateTime(2024, 3, 1, 12, 30, 0, DateTimeKind.Utc),
                };

                byte[] wire = null;
                // The bytes in wire are never sent over the socket by the test; they are handed to
                // the client's GetObject directly, and Flush carries whatever PutObject queued for
                // the peer.
                server.Send(() =>
                {
                    using (var s = new MemoryStream())
                    {
                        ((IRemotingContext)server).PutObject(sent, s, true);
                        wire = s.ToArray();
                    }
                    server.Flush();
                });

                // The client knows the type once the server's definition and flush have arrived.
                SkippedFile back = null;
                // GetObject is retried while it gives null: up to 100 tries with 50 ms between
                // them, about 5 s at most.
                for (int i = 0; i < 100 && back == null; i++)
                {
                    // The read runs on the client context's thread, inside its mutation.
                    context.Send(() =>
                    {
                        int pos = 0;
                        back = (SkippedFile)((IRemotingContext)client).GetObject(wire, ref pos);
                    });
                    if (back == null)
                        Thread.Sleep(50);
                }

                Assert.NotNull(back);
                // With the Value strategy the client builds its own object, so it is equal field
                // by field but not the same instance.
                Assert.NotSame(sent, back);
                Assert.Equal(sent.Reason, back.Reason);
                Assert.Equal(sent.FileSize, back.FileSize);
                Assert.Equal(sent.CreationTime, back.CreationTime);
                Assert.Null(back.ModificationTime);
                Assert.Null(back.ContentLocation);
            }
            finally
            {
                // The finally also runs when an assert fails, so the client, the server, this
                // test's own context and the socket are released either way.
                client.Dispose();
                server.Dispose();
                context.Dispose();
                tcp.Dispose();
            }
        }
            // A Folder on the server, as the library hands one out: a reference object, so the client
        // gets a generated proxy filled from the Folder adapter's fields.
        sealed class ServerFolder : Folder
        {
            public Folder Parent { get; set; }
            public ProfileData<bool> IsFavorite { get; set; }
            public ProfileData<bool> IsBanned { get; set; }
            public Image Image { get; set; }
            /// <summary>
            /// The event ignores handlers; the test never raises it.
            /// </summary>
            public event Action<Folder> Changed { add { } remove { } }
            public Zalsabex.Broker.Api.Broker Broker { get; set; }
            public MediaSource Source { get; set; }
            public string PathName { get; set; }
            public long? FileSize { get; set; }
            public int? TrackCount { get; set; }
            public DateTime? ModificationTime { get; set; }
            public DateTime? AddedTime { get; set; }
            public ContentLocation ContentLocation { get; set; }
        }

        static void _RegisterFolder(IRemotingContext cx)
        {
            // Folder gets id 2, the Reference strategy and persistence, and twelve properties
            // tagged 1 to 12 in the order the adapter reads them.
            cx.RegisterType(new TypeDescriptor(2, RemotingStrategy.Reference, TypePersistence.Persistent,
                "Zalsabex.Broker.Api.Folder", typeof(Folder),
                MemberDescriptor.EmptyArray, MemberDescriptor.EmptyArray,
                new[]
                {
                    new PropertyDescriptor(1, "Parent", PropertyType.Object),
                    new PropertyDescriptor(2, "IsFavorite", PropertyType.LengthPrefixed),
                    new PropertyDescriptor(3, "IsBanned", PropertyType.LengthPrefixed),
                    new PropertyDescriptor(4, "Image", PropertyType.Object),
                    new PropertyDescriptor(5, "Broker", PropertyType.Object),
                    new PropertyDescriptor(6, "Source", PropertyType.Enum),
                    new PropertyDescriptor(7, "PathName", PropertyType.String),
                    new PropertyDescriptor(8, "FileSize", PropertyType.NullableLong),
                    new PropertyDescriptor(9, "TrackCount", PropertyType.NullableInt),
                    new PropertyDescriptor(10, "ModificationTime", PropertyType.NullableDateTime),
                    new PropertyDescriptor(11, "AddedTime", PropertyType.NullableDateTime),
                    new PropertyDescriptor(12, "ContentLocation", PropertyType.Object),
                },
                new Eldelin_Broker_Api_Folder_Adapter(cx)));
        }

        [Fact]
        public void ReferenceObject_WrittenByTheServer_ReadsBackAsItsProxyOnTheClient()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpClient();
            tcp.Connect((IPEndPoint)listener.LocalEndpoint);
            var serversocket = listener.AcceptSocket();
            listener.Stop();

            // This test uses the shared context, not one of its own, since the Folder proxy
            // belongs to the RemotingThread shared states.
            var context = _libraryContext.Value;
            var server = new Server(serversocket);
            var client = new RemotingClientV2(context, new Sessions(), tcp.Client, null);
            try
            {
                _RegisterFolder(server);
                _RegisterFolder(client);
                server.Start();
                client.Start();

                // FileSize is left unset, so the client must read null for it.
                var sent = new ServerFolder
                {
                    Source = MediaSource.Library,
                    PathName = "/music/Quartets",
                    TrackCount = 12,
                    ModificationTime = new DateTime(2024, 3, 1, 12, 30, 0, DateTimeKind.Utc),
                };

                byte[] wire = null;
                server.Send(() =>
                {
                    using (var s = new MemoryStream())
                    {
                        ((IRemotingContext)server).PutObject(sent, s, false);
                        wire = s.ToArray();
                    }
                    server.Flush();
                });

                // The folder's fields come ahead of the flush; until then the client doesn't know its id.
                Folder back = null;
                string path = null;
                MediaSource? source = null;
                int? tracks = null;
                // size starts at 1 rather than null, so the null assert below passes only if the
                // proxy's FileSize was really read.
                long? size = 1;
                DateTime? modified = null;
                // GetObject throws RemotingException until the client knows the object's id; the
                // catch returns with back still null, and the loop tries again after 50 ms.
                for (int i = 0; i < 100 && back == null; i++)
                {
                    context.Send(() =>
                    {
                        try
                        {
                            int pos = 0;
                            back = (Folder)((IRemotingContext)client).GetObject(wire, ref pos);
                        }
                        catch (RemotingException)
                        {
                            return;
                        }
                        // The proxy's properties are read on the context thread and copied into
                        // locals, so the asserts outside never touch the proxy.
                        path = back.PathName;
                        source = back.Source;
                        tracks = back.TrackCount;
                        size = back.FileSize;
                        modified = back.ModificationTime;
                    });
                    if (back == null)
                        Thread.Sleep(50);
                }

                Assert.NotNull(back);
                // A reference object comes back as the generated proxy type, not as a
                // ServerFolder.
                Assert.IsType<Eldelin_Broker_Api_Folder_Proxy>(back);
                Assert.Equal(sent.PathName, path);
                Assert.Equal(MediaSource.Library, source);
                Assert.Equal(sent.TrackCount, tracks);
                Assert.Null(size);
                Assert.Equal(sent.ModificationTime, modified);
            }
            finally
            {
                client.Dispose();
                server.Dispose();
                tcp.Dispose();
            }
        }

        // The server's Library, as a DispatchProxy so the test needn't write its members: it
        // answers the listen-later duration for one profile, and fails the daily-picks count.
        public class ServerLibrary : System.Reflection.DispatchProxy
        {
            /// <summary>
            /// The one profile for which the listen-later call answers 1800; any other argument
            /// answers 0.
            /// </summary>
            internal static readonly Sooid Profile = new Sooid(1, 42L);

            /// <summary>
            /// Calls are matched by name, with the callback taken from args[1]. Any other member
            /// returns the default of a value return type, so a bool member gives false, and null
            /// otherwise.
            /// </summary>
            protected override object Invoke(System.Reflection.MethodInfo m, object[] args)
            {
                if (m.Name == "GetListenLaterDurationPreference")
                    ((ResultCallback<int>)args[1])(new Result<int>(Profile.Equals(args[0]) ? 1800 : 0));
                else if (m.Name == "GetDailyPicksBlacklistCount")
                    ((ResultCallback<int>)args[1])(Status.NotFound);
                else if (m.ReturnType.IsValueType && m.ReturnType != typeof(void))
                    return Activator.CreateInstance(m.ReturnType);
                return null;
            }
        }

        // Both sides name the two calls by the ids the Library proxy sends them under.
        static void _RegisterLibrary(IRemotingContext cx)
        {
            // Library gets id 3, no properties, and two methods whose ids must equal those the
            // generated Library proxy passes to CallMethod, so that the server's adapter can tell
            // the two calls apart.
            cx.RegisterType(new TypeDescriptor(3, RemotingStrategy.Reference, TypePersistence.Persistent,
                "Zalsabex.Broker.Api.Library", typeof(Library),
                new[] { new MemberDescriptor(573, "GetListenLaterDurationPreference"), new MemberDescriptor(711, "GetDailyPicksBlacklistCount") },
                MemberDescriptor.EmptyArray, PropertyDescriptor.EmptyArray,
                new Zalsabex_Broker_Api_Library_Adapter(cx)));
        }

        [Fact]
        public void LibraryCall_ThroughTheProxy_ReachesTheServersLibraryAndAnswers()
        {
            _LibraryCallsAnswer(_RegisterLibrary);
        }

        // Both sides register the whole type directory in place of the hand descriptor: the names
        // it gives the proxy's method ids bring each call to the case its adapter dispatches.
        [Fact]
        public void LibraryCall_WithTheTypeDirectoryOnBothSides_ReachesTheServersLibraryAndAnswers()
        {
            // GetTypes is given the context being filled, and each descriptor it returns is
            // registered there.
            _LibraryCallsAnswer(cx =>
            {
                foreach (var type in TypeDirectory.GetTypes(cx))
                    cx.RegisterType(type);
            });
        }

        // What the remoting layer takes from the directory: the peer names properties by position,
        // so property i must carry tag i + 1, and a member name the peer sends maps back to one id.
        [Fact]
        public void TypeDirectory_PropertiesStandAtTheirTags_AndEachMemberNameHasOneId()
        {
            // GetTypes is called with no context only to read the descriptors.
            var types = TypeDirectory.GetTypes(null);
            // For a type with three properties, the ids must be exactly 1, 2 and 3 in that order.
            Assert.All(types, t => Assert.Equal(Enumerable.Range(1, t.Properties.Length), t.Properties.Select(p => p.Id)));
            // The same method name may occur in several types, but all its occurrences must carry
            // one id; events are held to the same rule on the next line.
            Assert.All(types.SelectMany(t => t.Methods).GroupBy(m => m.Name), g => Assert.Single(g.Select(m => m.Id).Distinct()));
            Assert.All(types.SelectMany(t => t.Events).GroupBy(e => e.Name), g => Assert.Single(g.Select(e => e.Id).Distinct()));
            // Each proxy's CallMethod(_oid, N, ...), read from its IL (the constant after the load of
            // _oid), is the method of that name in the descriptor of the proxy's type.
            FieldInfo field(Module module, int token) { try { return module.ResolveField(token); } catch (ArgumentException) { return null; } }
            var flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // Every concrete, non-generic class in the directory's assembly that implements
            // IReferenceTypeProxy is checked.
            foreach (var proxy in typeof(TypeDirectory).Assembly.GetTypes().Where(p => p.IsClass && !p.ContainsGenericParameters && typeof(IReferenceTypeProxy).IsAssignableFrom(p)))
            {
                var own = types.Where(t => t.Type.IsAssignableFrom(proxy)).ToList();
                // Of the descriptors whose type the proxy implements, the most derived one is
                // kept, the one no other candidate derives from; with none or several, type is
                // null and any call found fails the assert.
                var type = own.SingleOrDefault(t => !own.Any(u => u != t && t.Type.IsAssignableFrom(u.Type)));
                // Nested non-public types are scanned too, so calls made inside the proxy's
                // lambdas are checked.
                foreach (var m in proxy.GetNestedTypes(BindingFlags.NonPublic).Append(proxy).SelectMany(n => n.GetMethods(flags)))
                {
                    // Methods without a body give an empty array and are skipped.
                    var il = m.GetMethodBody()?.GetILAsByteArray() ?? Array.Empty<byte>();
                    for (int i = 0; i + 6 < il.Length; i++)
                    {
                        byte ldc = il[i + 5];
                        // A match is a field load whose token resolves to _oid, followed at once
                        // by a constant load in its four-byte, one-byte or short form for 0 to 8.
                        if (il[i] != 0x7B || !(ldc == 0x20 || ldc == 0x1F || ldc >= 0x16 && ldc <= 0x1E) || field(m.Module, BitConverter.ToInt32(il, i + 1))?.Name != "_oid") continue;
                        // The four-byte form reads its operand as an int and the one-byte form
                        // sign-extends it; the short forms count up from 0, so the opcode two past
                        // the first one gives id 2.
                        int id = ldc == 0x20 ? BitConverter.ToInt32(il, i + 6) : ldc == 0x1F ? (sbyte)il[i + 6] : ldc - 0x16;
                        // A name in angle brackets keeps only the text inside the first pair, so a
                        // method named from Edit inside brackets yields Edit.
                        var name = m.Name.StartsWith('<') ? m.Name[1..m.Name.LastIndexOf('>')] : m.Name;
                        // Descriptor names read as the type, "::", the member and its arguments in
                        // parentheses, so only the bare member is compared with the end of the
                        // proxy's method name after its last dot.
                        Assert.True(type != null && type.Methods.Any(d => d.Id == id && d.Name.Split("::")[1].Split('(')[0] == name[(name.LastIndexOf('.') + 1)..]), $"{proxy.Name}: {id} {name}");
                    }
                }
            }
        }

        // A query's events stand at the ids RemoteQueryAdapter raises them with, so a peer that
        // maps them by name hands an added element to ElementAdded.
        [Fact]
        public void TypeDirectory_QueryEvents_StandAtTheIdsOfTheirNames()
        {
            // NotEmpty keeps the check below from passing on an empty list.
            var events = TypeDirectory.GetTypes(null).SelectMany(t => t.Events).Where(e => e.Name.StartsWith("Eldelin.Broker.Api.Query<")).ToList();
            Assert.NotEmpty(events);
            // Each query event not named ElementAdded must carry the ElementRemoved id, so any
            // other event under that prefix would fail here.
            Assert.All(events, e => Assert.Equal(e.Name.EndsWith("::ElementAdded") ? RemoteQuery.EVENTID_ELEMENTADDED : RemoteQuery.EVENTID_ELEMENTREMOVED, e.Id));
        }

        // A search result whose album count reads negative holds no albums.
        [Fact]
        public void MetadataSearchResult_WithANegativeAlbumCount_ReadsNoAlbums()
        {
            // Four flex ints are written, the -1 among them the negative album count the test is
            // about.
            var s = new MemoryStream();
            foreach (int i in new[] { 1, 2, -1, 0 })
                RemotingUtils.WriteFlexInt(i, s);
            // Index 0 is a default mapping and index 1 maps tag 1 as an object property.
            var props = new[] { default(PropertyMapping), new PropertyMapping(1, PropertyType.Object) };
            var result = new MetadataSearchResult();
            int pos = 0;
            new Eldelin_Broker_Api_MetadataSearchResult_Adapter(null).Populate(props, result, true, s.ToArray(), ref pos);
            // Assert.Empty throws on null, so this also shows that Albums is set to an empty
            // collection rather than left null.
            Assert.Empty(result.Albums);
        }

        // A v2 connection opens with init frames: the header Pack writes is the one ValidateHeader
        // takes, and another magic is refused.
        [Fact]
        public void InitFrame_AsPackWritesIt_PassesTheHeaderCheck()
        {
            // ValidateHeader returns the first value given to Pack, here 4.
            var frame = Zalsabex.Broker.Distributed.InitProtocolV2.Pack(4, Guid.NewGuid(), Guid.NewGuid());
            Assert.Equal(4, Zalsabex.Broker.Distributed.InitProtocolV2.ValidateHeader(frame));
            // Flipping the lowest bit of the first byte changes the magic, which ValidateHeader
            // must refuse with FormatException.
            frame[0] ^= 1;
            Assert.Throws<FormatException>(() => Zalsabex.Broker.Distributed.InitProtocolV2.ValidateHeader(frame));
        }

        // The server's side of the helper's path, as DispatchProxies answering by member name: its
        // Broker gives the Library and Images, the Library a query of its performers and the edit
        // it was sent, Images an image for the bytes it gets.
        public class ServerObject : System.Reflection.DispatchProxy
        {
            /// <summary>
            /// Maps a property to its value and a method name to an Action that receives the call's
            /// arguments.
            /// </summary>
            internal Dictionary<string, object> Values = new Dictionary<string, object>();

            protected override object Invoke(System.Reflection.MethodInfo m, object[] args)
            {
                // A getter such as get_Url is answered from the entry Url.
                if (m.Name.StartsWith("get_") && Values.TryGetValue(m.Name[4..], out var value))
                    return value;
                if (Values.TryGetValue(m.Name, out var answer))
                    ((Action<object[]>)answer)(args);
                else if (m.ReturnType.IsValueType && m.ReturnType != typeof(void))
                    return Activator.CreateInstance(m.ReturnType);
                return null;
            }

            /// <summary>
            /// The cast through object is needed because T is unconstrained.
            /// </summary>
            internal static T Create<T>(params (string, object)[] values)
            {
                var o = System.Reflection.DispatchProxy.Create<T, ServerObject>();
                foreach (var (name, value) in values)
                    ((ServerObject)(object)o).Values[name] = value;
                return o;
            }
        }

        /// <summary>
        /// A plain list acting as a query: its events ignore handlers and its index methods never
        /// call their callbacks.
        /// </summary>
        sealed class ServerQuery<T> : List<T>, Query<T>
        {
            public event Action<Query<T>, T> ElementAdded { add { } remove { } }
            public event Action<Query<T>, T> ElementRemoved { add { } remove { } }
            public event Action<Query<T>> Changed { add { } remove { } }
            public void NumericIndexOf(int value, ResultCallback<int> index) { }
            public void AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index) { }
            public void AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> chars) { }
            public void AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> index) { }
            public void Dispose() { }
        }

        sealed class BrokerServer : RemotingServerV2
        {
            /// <summary>
            /// The id the client asks GetService for; only this id gets the broker, and any other
            /// answers NotFound.
            /// </summary>
            internal static readonly Guid BrokerObject = new Guid("846ED3BC-A378-11E1-B272-5B4A6188709B");
            readonly object _broker;

            public BrokerServer(Socket socket, object broker) : base(socket)
            {
                _broker = broker;
                Initialize();
            }

            protected override void OnDispatchMessage(IRequestContext cx, IMessage r)
            {
            }

            protected override void OnGetService(Guid guid, ResultCallback<object> cb_result)
            {
                if (guid == BrokerObject)
                    cb_result(new Result<object>(_broker));
                else
                    cb_result(Status.NotFound);
            }
        }

        // What the helper does over remoting: it gets the Broker service, lists the performer query's
        // rows (PerformerLite crosses by the type directory's descriptor and its adapter), adds an
        // image from bytes and sends the edit that makes it a performer's main image.
        [Fact]
        public void HelperPath_ListsPerformersAndSetsAnImage_OverRemoting()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpClient();
            tcp.Connect((IPEndPoint)listener.LocalEndpoint);
            var serversocket = listener.AcceptSocket();
            listener.Stop();

            var photo = ServerObject.Create<Image>(("Url", "/api/image/7"));
            // The second performer sets only its id and name, so its Photo and PhotoCount come
            // back null.
            var performers = new ServerQuery<PerformerLite>
            {
                ServerObject.Create<PerformerLite>(("PerformerId", 1794L), ("Name", "Ada Quartet"), ("Photo", photo), ("PhotoCount", (int?)1)),
                ServerObject.Create<PerformerLite>(("PerformerId", 2050L), ("Name", "Bruno")),
            };
            PerformerQueryCriteria criteria = null;
            LibraryEdit edit = null;
            byte[] imagebytes = null;
            var added = ServerObject.Create<Image>(("Url", "/api/image/8"));
            // The argument indexes follow each call's parameters: PerformerQuery keeps the
            // criteria from args[1] and answers through args[2], and Edit keeps the edit from
            // args[0] and answers Success through args[1].
            var library = ServerObject.Create<Library>(
                ("PerformerQuery", (Action<object[]>)(a => { criteria = (PerformerQueryCriteria)a[1]; ((ResultCallback<Query<PerformerLite>>)a[2])(new Result<Query<PerformerLite>>(performers)); })),
                ("Edit", (Action<object[]>)(a => { edit = (LibraryEdit)a[0]; ((ResultCallback)a[1])(Status.Success); })));
            // AddImage answers with an image whose Url differs from the photo's, so the test can
            // tell which image came back.
            var images = ServerObject.Create<Images>(
                ("AddImage", (Action<object[]>)(a => { imagebytes = (byte[])a[0]; ((ResultCallback<Image>)a[1])(new Result<Image>(added)); })));
            var broker = ServerObject.Create<Zalsabex.Broker.Api.Broker>(("Library", library), ("Images", images));

            var context = _libraryContext.Value;
            var server = new BrokerServer(serversocket, broker);
            var client = new RemotingClientV2(context, new Sessions(), tcp.Client, null);
            try
            {
                // Both sides register the whole type directory before either starts.
                foreach (var cx in new IRemotingContext[] { server, client })
                    foreach (var type in TypeDirectory.GetTypes(cx))
                        cx.RegisterType(type);
                server.Start();
                client.Start();

                // Sends the call on the context thread, waits up to 10 s for its callback and
                // fails with the status if the result isn't a success; otherwise it returns the
                // value.
                T call<T>(Action<ResultCallback<T>> send)
                {
                    Result<T> result = null;
                    using (var done = new ManualResetEventSlim())
                    {
                        context.Send(() => send(r => { result = r; done.Set(); }));
                        Assert.True(done.Wait(10000));
                    }
                    Assert.True(result.IsSuccess, result.Status.ToString());
                    return result.Value;
                }

                // The client's GetService answers with a proxy of the broker the server handed
                // out.
                var remote = (Zalsabex.Broker.Api.Broker)call<object>(cb => client.GetService(BrokerServer.BrokerObject, cb));
                // The criteria's IncludeHidden is checked on the server's side below, so it must
                // cross the wire.
                var query = call<Query<PerformerLite>>(cb => remote.Library.PerformerQuery(Sooid.Empty,
                    new PerformerQueryCriteria { IncludeHidden = true }, cb));
                var rows = new List<(long, string, string, int?)>();
                // The query's rows are read on the context thread, since its elements are proxies.
                context.Send(() =>
                {
                    foreach (var p in query)
                        rows.Add((p.PerformerId, p.Name, p.Photo?.Url, p.PhotoCount));
                });
                Assert.True(criteria.IncludeHidden);
                // Bruno's row shows the defaults of an unset reference property and an unset int?,
                // both null.
                Assert.Equal(new[] { (1794L, "Ada Quartet", "/api/image/7", (int?)1), (2050L, "Bruno", (string)null, (int?)null) }, rows);

                var bytes = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10 };
                var image = call<Image>(cb => remote.Images.AddImage(bytes, cb));
                string url = null;
                context.Send(() => url = image.Url);
                Assert.Equal("/api/image/8", url);
                // Assert.Equal compares the arrays element by element, so the bytes must arrive in
                // order and intact.
                Assert.Equal(bytes, imagebytes);

                // Edit's callback takes a plain result, so it is mapped to a Result<bool>: success
                // gives true, and a failure keeps its status.
                call<bool>(cb => remote.Library.Edit(new LibraryEdit
                {
                    Performers = new List<PerformerEdit>
                    {
                        new PerformerEdit
                        {
                            PerformerId = 1794,
                            MainImage = new EditOptionalRef<Image> { EditValue = image },
                            Images = new EditList<Image> { AddValues = new List<Image> { image } },
                        }
                    }
                }, r => cb(r.IsSuccess ? new Result<bool>(true) : new Result<bool>(r))));
                var sent = Assert.Single(edit.Performers);
                Assert.Equal(1794, sent.PerformerId);
                // The image proxy sent back resolves on the server to the very object AddImage
                // handed out, not to a copy.
                Assert.Same(added, sent.MainImage.EditValue);
                Assert.Same(added, Assert.Single(sent.Images.AddValues));
            }
            finally
            {
                client.Dispose();
                server.Dispose();
                tcp.Dispose();
            }
        }

        // SharedState posts to the first mutator context it meets for a thread type, for the rest of
        // the process, so the calls of all the tests with the RemotingThread run on one; it joins
        // both built shared states, as the proxies are of both.
        static readonly Lazy<RemotingClientContext<Zalsabex.Broker.RemotingThread>> _libraryContext = new(() =>
        {
            // Built once, on the first Value; the tests that use it never dispose it, so it stays
            // for the rest of the run. Entry and Exit join both shared states for RemotingThread.
            var context = new RemotingClientContext<Zalsabex.Broker.RemotingThread>();
            context.Entry += SharedState<Zalsabex.Broker.RemotingThread>.BeginMutation;
            context.Exit += SharedState<Zalsabex.Broker.RemotingThread>.EndMutation;
            context.Entry += Eldelin.Concurrency.SharedState<Zalsabex.Broker.RemotingThread>.BeginMutation;
            context.Exit += Eldelin.Concurrency.SharedState<Zalsabex.Broker.RemotingThread>.EndMutation;
            context.Start();
            return context;
        });

        /// <summary>
        /// Sends a Library DispatchProxy to the client as a reference object, then makes both calls
        /// through the client's proxy and checks the answers; the register argument decides how
        /// both sides learn the types.
        /// </summary>
        static void _LibraryCallsAnswer(Action<IRemotingContext> register)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var tcp = new TcpClient();
            tcp.Connect((IPEndPoint)listener.LocalEndpoint);
            var serversocket = listener.AcceptSocket();
            listener.Stop();

            var context = _libraryContext.Value;
            var server = new Server(serversocket);
            var client = new RemotingClientV2(context, new Sessions(), tcp.Client, null);
            try
            {
                register(server);
                register(client);
                server.Start();
                client.Start();

                var lib = System.Reflection.DispatchProxy.Create<Library, ServerLibrary>();
                byte[] wire = null;
                server.Send(() =>
                {
                    using (var s = new MemoryStream())
                    {
                        ((IRemotingContext)server).PutObject(lib, s, false);
                        wire = s.ToArray();
                    }
                    server.Flush();
                });

                Library back = null;
                // As in the Folder test, RemotingException means the client doesn't know the
                // object yet, and the loop tries again.
                for (int i = 0; i < 100 && back == null; i++)
                {
                    context.Send(() =>
                    {
                        try
                        {
                            int pos = 0;
                            back = (Library)((IRemotingContext)client).GetObject(wire, ref pos);
                        }
                        catch (RemotingException)
                        {
                        }
                    });
                    if (back == null)
                        Thread.Sleep(50);
                }
                Assert.IsType<Zalsabex_Broker_Api_Library_Proxy>(back);

                Result<int> duration = null, picks = null;
                // Both calls are made in one Send, and each callback signals once, so the wait
                // ends only after both answers arrive, or after 10 s.
                using (var done = new CountdownEvent(2))
                {
                    context.Send(() =>
                    {
                        back.GetListenLaterDurationPreference(ServerLibrary.Profile, r => { duration = r; done.Signal(); });
                        back.GetDailyPicksBlacklistCount(ServerLibrary.Profile, r => { picks = r; done.Signal(); });
                    });
                    Assert.True(done.Wait(10000));
                }

                Assert.True(duration.IsSuccess);
                Assert.Equal(1800, duration.Value);
                // The NotFound status that the server's Library answers reaches the client
                // unchanged.
                Assert.Equal(Status.NotFound, picks.Status);
            }
            finally
            {
                client.Dispose();
                server.Dispose();
                tcp.Dispose();
            }
        }
    }
}
