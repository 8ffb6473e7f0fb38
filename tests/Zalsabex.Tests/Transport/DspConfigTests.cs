/*
 * Checks through reflection how DspConfig's non-public GetCompatibilitySRCPlan picks the first
 * resampling rate for 16-bit stereo sent to two devices at once. SharedPlan gives the broker's
 * static config a value only for the call and then restores what it found. Each test reads just
 * the sample rate of the plan's InitialSRCFormat: 22050 Hz comes out as 44100, while 32000 stays
 * as it is.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Zalsabex.Audio;
using Zalsabex.Broker.Audio;
using Zalsabex.Broker.Transport;
using Xunit;

namespace Zalsabex.Tests.Transport
{
    public class DspConfigTests
    {
        /// <summary>
        /// An output that plays 44.1 and 48 kHz stereo, as a Cast device does.
        /// </summary>
        sealed class Device : IAudioDevice
        {
            public Device() { CommonConfig = new AudioDeviceCommonConfig(null, this); }
            public string Name => "device";
            public Sooid EndpointId => default;
            public string PushDeviceId => null;
            public AudioDeviceCommonConfig CommonConfig { get; }
            /// <summary>
            /// Both devices report only these two formats, so neither 22050 nor 32000 is among
            /// them.
            /// </summary>
            public IList<StreamFormat> SupportedFormats { get; } = new List<StreamFormat> { new(2, 16, 44100), new(2, 16, 48000) };
            public Endpoint Endpoint => null;
            public MQACapabilities? MQACapabilities => null;
            public DeviceAutodetectData AutodetectData => null;
            public bool OverrideProduct => false;
            public Product OverrideProductValue => null;
            public Product OverrideBridgeProductValue => null;
            public bool IsUserEnabled => true;
        }

        static SRCPlan SharedPlan(int samplerate)
        {
            // The plan reads the broker's config; one with MQA decoding off is enough here.
            var config = typeof(Zalsabex.Broker.Modules.Core).GetField("__config", BindingFlags.Static | BindingFlags.NonPublic);
            var saved = config.GetValue(null);
            // A config already set is kept; otherwise an uninitialized BrokerConfig runs no
            // constructor and has every field at its default.
            config.SetValue(null, saved ?? RuntimeHelpers.GetUninitializedObject(typeof(Zalsabex.Broker.Api.BrokerConfig)));
            try
            {
                var plan = typeof(DspConfig).GetMethod("GetCompatibilitySRCPlan", BindingFlags.Static | BindingFlags.NonPublic);
                // Two devices stand for the shared endpoint the test names refer to; both trailing
                // flags are passed as false.
                var devices = new List<IAudioDevice> { new Device(), new Device() };
                return (SRCPlan)plan.Invoke(null, new object[] { new StreamFormat(2, 16, samplerate), devices, false, false });
            }
            finally
            {
                // Restoring in finally puts the field back even if Invoke throws, so a field that
                // was null is null again for later tests.
                config.SetValue(null, saved);
            }
        }

        [Fact]
        public void GetCompatibilitySRCPlan_22050OnSharedEndpoint_ResamplesTo44100()
        {
            Assert.Equal(44100, SharedPlan(22050).InitialSRCFormat.SampleRate);
        }

        [Fact]
        public void GetCompatibilitySRCPlan_32000OnSharedEndpoint_KeepsTheRate()
        {
            Assert.Equal(32000, SharedPlan(32000).InitialSRCFormat.SampleRate);
        }
    }
}
