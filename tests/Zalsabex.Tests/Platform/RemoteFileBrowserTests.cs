using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Xunit;
using Zalsabex.Broker;
using Zalsabex.Client;
using Zalsabex.FileSystem;
using static Zalsabex.Tests.Broker.RemotingRoundTripTests;
using Api = Zalsabex.Broker.Api;

namespace Zalsabex.Tests.Platform
{
    /// <summary>
    /// The client's file system over a server's drive (RemoteBrokerFileSystem) against the built
    /// server's "/remotefs/" handler, on a temporary folder of the root drive.
    /// </summary>
    [Collection("SOOD port")]
    public class RemoteFileBrowserTests
    {
        // The client's root reads only its local broker and the broker it is connected to, so the
        // shell is taken without running its constructor.
        sealed class ClientRoot : RootBase
        {
            ClientRoot() : base(null, null, null, null) { }
        }

        [Fact]
        public async Task RemoteBrokerFileSystem_GetsTheAnswersItReads()
        {
            using var server = new ServerProcess();
            string root = server.Root;
            int http = server.HttpPort;
            // The client finds the connected broker's BaseUrl among its local broker's remote
            // brokers, and names the drive by its volume id (on Linux the root volume's).
            var brokerid = Guid.NewGuid();
            var remote = ServerObject.Create<Api.RemoteBroker>(("BrokerId", brokerid), ("BaseUrl", $"http://127.0.0.1:{http}"));
            var client = RuntimeHelpers.GetUninitializedObject(typeof(ClientRoot));
            typeof(RootBase).GetField("_localbroker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client,
                ServerObject.Create<Api.Root>(("DistributedBroker", ServerObject.Create<Api.DistributedBroker>(("AllRemoteBrokers", new[] { remote }.ToDataList())))));
            typeof(RootBase).GetField("_broker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, ServerObject.Create<Api.Broker>(("BrokerId", brokerid)));
            using var fs = new RemoteBrokerFileSystemProvider((RootBase)client, "LINUXROOT").Use("test");
            var none = CancellationToken.None;

            // The volume scan ends after the port opens, so the drive is asked for until it is there.
            var dir = fs.GetDir(root);
            Result<IFileSystemDir> made = null;
            for (int i = 0; i < 20 && (made = await fs.MkDir(dir, "box", none)).Status == Status.NotFound; i++)
                await Task.Delay(500);
            Assert.True(made.IsSuccess, made.ToString());
            var box = made.Value;
            Assert.True((await fs.MkDir(box, "sub", none)).IsSuccess);
            Assert.True((await fs.PutFile(new MemoryStream(new byte[] { 1, 2, 3 }), box, "a.bin", false, none)).IsSuccess);

            var entries = (await fs.LsDir(box, none)).Value.OrderBy(e => e.Name).ToList();
            Assert.Equal(new[] { "a.bin", "sub" }, entries.Select(e => e.Name));
            Assert.Equal((3L, true), (entries[0].Size, entries[0].Directory == null));
            Assert.NotNull(entries[1].Directory);
            Assert.Equal(FileSystemEntryType.Directory, (await fs.Exists(dir, "box", none)).Value);
            Assert.Equal(FileSystemEntryType.File, (await fs.Exists(box, "a.bin", none)).Value);
            var copy = new MemoryStream();
            Assert.True((await fs.GetFile(box, "a.bin", copy, none)).IsSuccess);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.ToArray());

            Assert.True((await fs.Move(box, "a.bin", entries[1].Directory, "b.bin", none)).IsSuccess);
            Assert.True(File.Exists(Path.Combine(root, "box", "sub", "b.bin")));
            Assert.True((await fs.RmFile(entries[1].Directory, "b.bin", none)).IsSuccess);
            Assert.Equal(Status.NotFound, (await fs.Exists(entries[1].Directory, "b.bin", none)).Status);
            Assert.Equal(Status.NotFound, (await fs.LsDir(fs.GetDir(box, "gone"), none)).Status);
            var space = (await fs.GetSpace(box, none)).Value;
            Assert.True(space.TotalBytes > 0 && space.AvailableBytes <= space.TotalBytes);
        }
    }
}
