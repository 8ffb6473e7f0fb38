/*
 * Checks how the Valbedor management client handles lines from its device and its own closing. A
 * nested subclass pushes a line straight into the client's unsolicited-data handler, so no device
 * is needed; each test hooks an event, feeds lines or calls Close, and asserts on what it saw.
 */
using System.Net.Sockets;
using System.Threading;
using Xunit;
using Zalsabex.Audio.Valbedor;

namespace Zalsabex.Tests.Audio
{
    // The lines a Valbedor device sends on its management connection, as the client reads them.
    public class ValbedorManagementTests
    {
        sealed class Client : EndpointManagementClient
        {
            /// <summary>
            /// The socket is created but never connected, since the tests only call the handler and
            /// Close.
            /// </summary>
            public Client() : base(new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), true) { }

            public void Receive(string line) => OnUnsolicitedData(line);
        }

        [Fact]
        public void VolumeTypeLine_AfterReady_ReportsTheCurrentVolume()
        {
            using var client = new Client();
            (VolumeType type, int start, int end, int volume)? seen = null;
            client.VolumeTypeChanged += (type, start, end, volume) => seen = (type, start, end, volume);

            client.Receive("r");
            // volume, range start, range end, type
            client.Receive("V40,0,100,digitaldb");

            // The line carries the volume first, while the event and tuple put it last, so 40
            // moves from first to last place.
            Assert.Equal((VolumeType.DigitalDb, 0, 100, 40), seen);
        }

        [Fact]
        public void Close_ByTheCaller_RaisesClosed()
        {
            var client = new Client();
            using var closed = new ManualResetEventSlim();
            client.Closed += () => closed.Set();

            client.Close();

            Assert.True(closed.Wait(5000));
        }
    }
}
