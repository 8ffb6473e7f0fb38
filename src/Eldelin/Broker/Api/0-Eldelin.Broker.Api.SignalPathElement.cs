/*
 * Connects the SignalPathElement type to the remoting layer through the adapter interface. For
 * incoming remote objects, Create builds a proxy that holds the shared remoting context and an
 * object id, and Populate then hands the decoding of its state to that proxy. For outgoing
 * SignalPathElement instances, Serialize writes the fields as tag-value pairs and ends with tag 0.
 * This adapter handles no remote methods, so Call always throws.
 */
using System;
using System.IO;
using Base;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Create and Populate work on the proxy type, while Serialize and Call take the
    /// SignalPathElement itself. Each method casts its object argument to the type it expects and
    /// throws InvalidCastException if it receives the other one.
    /// </summary>
    public class Eldelin_Broker_Api_SignalPathElement_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        /// <summary>
        /// Set once in the constructor. It is passed to every proxy that Create builds, and
        /// Serialize uses it to write nested objects.
        /// </summary>
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

        public Eldelin_Broker_Api_SignalPathElement_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
            _cx = cx;
        }

        /// <summary>
        /// The returned proxy knows only the context and the remote object id. Its properties stay
        /// unset until Populate is called with the same object.
        /// </summary>
        public object Create(long oid) {
            return new Eldelin_Broker_Api_SignalPathElement_Proxy(_cx, oid);
        }

        /// <summary>
        /// The proxy does all the decoding, reading from r starting at pos. Because pos is passed
        /// by ref, the caller sees how far it advanced. The initial flag is passed through
        /// unchanged.
        /// </summary>
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
            var h = (Eldelin_Broker_Api_SignalPathElement_Proxy)obj;
            h.Populate(props, initial, r, ref pos);
        }

        /// <summary>
        /// Writes each field that differs from its default as a tag number followed by its value,
        /// in ascending tag order from 1 to 47, then closes with tag 0. For example, a value with a
        /// nonzero Quality, UniqueId 0 and only Source set writes tag 1, the Quality integer, tag
        /// 3, the Source object, and then tag 0. A field left at 0 or null writes nothing, so the
        /// stream does not distinguish it from a field that was never set.
        /// </summary>
        public void Serialize(object obj, Stream stream) {
            var h = (Zalsabex.Broker.Api.SignalPathElement)obj;
            // Quality is written as its integer value, and the member whose value is 0 counts as
            // the default and is skipped.
            if ((int)h.Quality != 0) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)h.Quality, stream);
            }
            // A UniqueId of 0 is not sent.
            if (h.UniqueId != 0) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
                Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(h.UniqueId, stream);
            }
            // From here on every field is an object reference written through the context. The tag
            // numbers are what identifies each field in the stream, so renumbering or reusing one
            // changes how the stream is read.
            if (h.Source != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
                _cx.PutObject(h.Source, stream, false);
            }
            // A null setting takes no space in the stream; only non-null settings are written.
            if (h.UpgradeBitDepth != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
                _cx.PutObject(h.UpgradeBitDepth, stream, false);
            }
            if (h.VolumeNormalization != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
                _cx.PutObject(h.VolumeNormalization, stream, false);
            }
            if (h.CrossFade != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
                _cx.PutObject(h.CrossFade, stream, false);
            }
            if (h.SampleRateConversion != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
                _cx.PutObject(h.SampleRateConversion, stream, false);
            }
            if (h.DsdSampleRateConversion != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
                _cx.PutObject(h.DsdSampleRateConversion, stream, false);
            }
            if (h.MonoToStereo != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
                _cx.PutObject(h.MonoToStereo, stream, false);
            }
            if (h.Truncate != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
                _cx.PutObject(h.Truncate, stream, false);
            }
            if (h.MQBRestore != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
                _cx.PutObject(h.MQBRestore, stream, false);
            }
            if (h.MQBPreserve != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
                _cx.PutObject(h.MQBPreserve, stream, false);
            }
            if (h.Dither != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
                _cx.PutObject(h.Dither, stream, false);
            }
            if (h.DigitalVolume != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
                _cx.PutObject(h.DigitalVolume, stream, false);
            }
            if (h.HeadroomGain != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
                _cx.PutObject(h.HeadroomGain, stream, false);
            }
            if (h.AnalogVolume != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
                _cx.PutObject(h.AnalogVolume, stream, false);
            }
            if (h.Output != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
                _cx.PutObject(h.Output, stream, false);
            }
            if (h.DsdToPcm != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
                _cx.PutObject(h.DsdToPcm, stream, false);
            }
            if (h.PcmToDsd != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
                _cx.PutObject(h.PcmToDsd, stream, false);
            }
            if (h.DsdEncapsulate != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
                _cx.PutObject(h.DsdEncapsulate, stream, false);
            }
            if (h.Raat != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
                _cx.PutObject(h.Raat, stream, false);
            }
            if (h.HQPlayer != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
                _cx.PutObject(h.HQPlayer, stream, false);
            }
            if (h.TelnorexAir != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
                _cx.PutObject(h.TelnorexAir, stream, false);
            }
            if (h.SpeakerSetup != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
                _cx.PutObject(h.SpeakerSetup, stream, false);
            }
            if (h.ParametricEQ != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
                _cx.PutObject(h.ParametricEQ, stream, false);
            }
            if (h.ProceduralEQ != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
                _cx.PutObject(h.ProceduralEQ, stream, false);
            }
            if (h.OpenHeadphones != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, stream);
                _cx.PutObject(h.OpenHeadphones, stream, false);
            }
            if (h.Loudness != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, stream);
                _cx.PutObject(h.Loudness, stream, false);
            }
            if (h.Upmixing != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, stream);
                _cx.PutObject(h.Upmixing, stream, false);
            }
            if (h.Convolution != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, stream);
                _cx.PutObject(h.Convolution, stream, false);
            }
            if (h.ChannelMapping != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, stream);
                _cx.PutObject(h.ChannelMapping, stream, false);
            }
            if (h.ChannelMixing != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, stream);
                _cx.PutObject(h.ChannelMixing, stream, false);
            }
            if (h.Crossfeed != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33, stream);
                _cx.PutObject(h.Crossfeed, stream, false);
            }
            if (h.EQ != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34, stream);
                _cx.PutObject(h.EQ, stream, false);
            }
            if (h.AudioDistribution != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(35, stream);
                _cx.PutObject(h.AudioDistribution, stream, false);
            }
            if (h.InvertPhase != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(36, stream);
                _cx.PutObject(h.InvertPhase, stream, false);
            }
            if (h.DownmixToMono != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(37, stream);
                _cx.PutObject(h.DownmixToMono, stream, false);
            }
            if (h.Balance != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(38, stream);
                _cx.PutObject(h.Balance, stream, false);
            }
            if (h.Delay != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(39, stream);
                _cx.PutObject(h.Delay, stream, false);
            }
            if (h.DSP != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(40, stream);
                _cx.PutObject(h.DSP, stream, false);
            }
            if (h.WirelessTransmission != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(41, stream);
                _cx.PutObject(h.WirelessTransmission, stream, false);
            }
            if (h.WiredTransmission != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(42, stream);
                _cx.PutObject(h.WiredTransmission, stream, false);
            }
            if (h.Amplifier != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(43, stream);
                _cx.PutObject(h.Amplifier, stream, false);
            }
            if (h.MQA != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(44, stream);
                _cx.PutObject(h.MQA, stream, false);
            }
            if (h.Wisa != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(45, stream);
                _cx.PutObject(h.Wisa, stream, false);
            }
            if (h.MultiBandEQ != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(46, stream);
                _cx.PutObject(h.MultiBandEQ, stream, false);
            }
            if (h.SpeakerPlacement != null) {
                Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(47, stream);
                _cx.PutObject(h.SpeakerPlacement, stream, false);
            }
            // No field uses tag 0, so it can mark the end of the list. Without it, the field
            // sequence would have no terminator.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
        }

        /// <summary>
        /// Binding and unbinding do nothing for this type.
        /// </summary>
        public void Bind(object obj) {}

        public void Unbind(object obj) {}

        /// <summary>
        /// No method id is matched. The object is cast first, so an object of the wrong type raises
        /// InvalidCastException, and any other input ends in MissingMethodException naming the id.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
            var h = (Zalsabex.Broker.Api.SignalPathElement)obj;
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
