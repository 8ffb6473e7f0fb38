using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zalsabex.Audio;
using Zalsabex.Broker.Transport;
using Xunit;

namespace Zalsabex.Tests.Transport
{
    public class ValbedorZonePlayerTests
    {
        /// <summary>
        /// The resync silence at a stream's start fills whole stereo frames: ten 16-bit stereo
        /// frames are forty zero bytes, not twenty.
        /// </summary>
        [Fact]
        public void ReadFrames_StereoResyncDelay_WritesWholeFramesOfSilence()
        {
            var player = (ValbedorZonePlayer)RuntimeHelpers.GetUninitializedObject(typeof(ValbedorZonePlayer));
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            typeof(ValbedorZonePlayer).GetField("_format", flags).SetValue(player, new StreamFormat(2, 16, 44100));
            typeof(ValbedorZonePlayer).GetField("_resync_delay_samples_remaining", flags).SetValue(player, 10);
            var buf = Enumerable.Repeat((byte)0xFF, 40).ToArray();

            var read = (int)typeof(ValbedorZonePlayer).GetMethod("_ReadFrames", flags).Invoke(player, new object[] { buf, 0, 10, 0L });

            Assert.Equal(10, read);
            Assert.All(buf, b => Assert.Equal(0, b));
        }
    }
}
