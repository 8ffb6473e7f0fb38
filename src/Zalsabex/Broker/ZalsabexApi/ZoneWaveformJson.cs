using Base;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement;
using Bits = Zalsabex.BitsManagement.Bits;
using Zalsabex;

namespace Zalsabex.Broker.ZalsabexApi
{
    /// <summary>
    /// API 1.0 said zone state could include a waveform, but I didn't
    /// really implement it. API 1.1 said that those numbers were [0..255],
    /// but they are actually [0..256). ZalsabexApi should scale the waveform
    /// to the specified range when sending JSON.
    /// </summary>
    static class ZoneWaveformJson
    {
        internal const int ZeroWaveformLength = 2000;

        // back compat, default to old (buggy) behaviour of always appending zero waveform
        internal const bool SendZeroWaveformDefault = true;

        /// <summary>
        /// Reads the send_zero_waveform setting on every call and falls back to
        /// SendZeroWaveformDefault when it is not set.
        /// </summary>
        internal static void AppendWaveform(JDictionary ret, DataList<int> waveformdata) {
            AppendWaveform(ret, waveformdata, Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.api.send_zero_waveform").GetBool(SendZeroWaveformDefault));
        }

        internal static void AppendWaveform(JDictionary ret, DataList<int> waveformdata, bool send_zero_waveform) {
            if(null != waveformdata) {
                // Divides by 256 rather than 255, so the input range [0..256) maps to [0..1). For
                // example, 128 becomes 0.5 and 255 becomes about 0.996.
                ret["waveform"] = new JList(System.Linq.Enumerable.Select(waveformdata, x => {
                    return (object)(((double)x) / 256.0);
                }));
            } else {
                // With no data and the setting off, no "waveform" key is added at all, rather than
                // an empty list.
                if(send_zero_waveform) {
                    // Pads with ZeroWaveformLength (2000) zero samples so clients expecting a
                    // waveform still get one.
                    ret["waveform"] = new JList(System.Linq.Enumerable.Repeat((object)0.0, ZeroWaveformLength));
                }
            }
        }
    }
}
