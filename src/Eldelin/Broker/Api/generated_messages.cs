/*
 * Sixteen ITypeAdapter implementations, one for each DataList element type used by the broker API,
 * let the remoting layer create, fill and write list objects. Each adapter keeps the
 * IRemotingContext it was built with and passes it to every proxy that Create makes. Populate then
 * casts the object back to that proxy and lets the proxy read its own properties from the byte
 * buffer. Serialize writes the element count followed by each element: most lists hand elements to
 * the context's PutObject, DsdStrategy values are written as integers, and doubles are written
 * with WriteDouble. Bind and Unbind do nothing, and Call rejects every method id, so no list has
 * remote methods.
 */
using System.IO;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using MissingMethodException = Zalsabex.Broker.Remoting.MissingMethodException;

namespace Eldelin.Broker.Api {
   /// <summary>
   /// Adapter for DataList&lt;Channel&gt;; apart from the context it holds no state, so one
   /// instance can serve any number of such lists.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Channel___Adapter : ITypeAdapter {
      /// <summary>
      /// Set once in the constructor; it is given to each proxy that Create builds and is used by
      /// Serialize to write each element.
      /// </summary>
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Channel___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      /// <summary>
      /// Returns a new, empty proxy tied to the given object id and this adapter's context; its
      /// data arrives later through Populate.
      /// </summary>
      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Channel___Proxy(_cx, oid);
      }

      /// <summary>
      /// obj must be a proxy made by Create, or the cast throws InvalidCastException. The proxy
      /// reads from r starting at pos and moves pos forward, so the caller's cursor ends just after
      /// the bytes it used.
      /// </summary>
      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Channel___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Channel___Proxy) obj;
         proxy.Populate(props, initial, r, ref pos);
      }

      /// <summary>
      /// Writes a count-prefixed list: first h.Count as an integer, then one entry per element in
      /// list order. For two channels the stream holds the count 2 followed by two object entries.
      /// obj must be a DataList&lt;Channel&gt;, or the cast throws.
      /// </summary>
      public void Serialize(object obj, Stream stream)
      {
         DataList<Channel> h = (DataList<Channel>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (Channel p in h)
         {
             // Each channel is handed to the context, so how a channel is encoded is decided there
             // and not in this adapter.
             _cx.PutObject(p, stream, false);
         }
      }

      /// <summary>
      /// Empty: binding a list needs no extra work in this adapter.
      /// </summary>
      public void Bind(object obj)
      {

      }

      /// <summary>
      /// Empty for the same reason as Bind; nothing is released on unbind.
      /// </summary>
      public void Unbind(object obj)
      {

      }

      /// <summary>
      /// A list has no callable methods, so every method id throws and cb_result is never called.
      /// </summary>
      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;DsdStrategy&gt;; unlike most adapters here, its Serialize writes
   /// elements as plain values and not through the context.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DsdStrategy___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DsdStrategy___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         // Same contract as the other Create methods: a new proxy for this object id, filled in
         // later.
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DsdStrategy___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DsdStrategy___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DsdStrategy___Proxy) obj;
         // Reading and advancing pos is left to the proxy; this method only checks the type
         // through the cast.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         // The cast throws if obj is not a DataList<DsdStrategy>.
         DataList<DsdStrategy> h = (DataList<DsdStrategy>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (DsdStrategy p in h)
         {
             // Each value is converted to int and written inline after the count, so a list of
             // three values becomes the count 3 followed by three integers, with no object
             // entries.
             RemotingUtils.WriteInteger((int)p, stream);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // No method ids are valid for this list type.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;AudioDeviceVolumeControl&gt;; its elements are written as object
   /// entries through the context.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy) obj;
         // The proxy consumes its properties from r and advances pos itself.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         // An empty list writes only the count 0 and nothing after it.
         DataList<AudioDeviceVolumeControl> h = (DataList<AudioDeviceVolumeControl>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (AudioDeviceVolumeControl p in h)
         {
             // Each volume control goes through the context's PutObject with the same false flag
             // as the other object lists.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Throws for any id; volume control lists expose no calls.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;double&gt;; elements are raw numbers written right after the count.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__double___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__double___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         // The proxy for a double list is created the same way as the object-list proxies, from
         // the context and object id.
         return new Eldelin_Broker_Api_DataList__double___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__double___Proxy proxy =
            (Eldelin_Broker_Api_DataList__double___Proxy) obj;
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         // The cast throws if obj is not a DataList<double>.
         DataList<double> h = (DataList<double>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (double p in h)
         {
             // Each value goes through WriteDouble with no object framing, so a list {1.5, 2.0}
             // becomes the count 2 followed by two doubles.
             RemotingUtils.WriteDouble(p, stream);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // No method ids exist for double lists.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;RaatServerAudioDevice&gt;; same shape as the Channel adapter, with
   /// elements written through the context.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServerAudioDevice___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServerAudioDevice___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServerAudioDevice___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServerAudioDevice___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RaatServerAudioDevice___Proxy) obj;
         // Reading stops where the proxy's properties end, and pos is left at that point for the
         // caller.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<RaatServerAudioDevice> h = (DataList<RaatServerAudioDevice>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (RaatServerAudioDevice p in h)
         {
             // Devices are written one after another in enumeration order, after the count.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Every call attempt throws, naming the rejected id in the message.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;SignalPathElement&gt;; it writes a count-prefixed sequence of object
   /// entries.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         // The proxy keeps the context so its later reads can resolve data through the same
         // context.
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy) obj;
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<SignalPathElement> h = (DataList<SignalPathElement>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (SignalPathElement p in h)
         {
             // Each signal path element is written by the context, so the order of the list is the
             // order on the stream.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Signal path lists accept no method ids.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;DspPreset&gt;; the only behaviour that differs from its siblings is
   /// the element type in the casts.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspPreset___Proxy) obj;
         // A wrong object type fails in the cast before anything is read from r.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         // The cast throws if obj is not a DataList<DspPreset>.
         DataList<DspPreset> h = (DataList<DspPreset>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (DspPreset p in h)
         {
             // Presets are written as object entries through the context.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // No remote methods for preset lists.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;ParametricEqualizerPreset&gt;; it follows the count-then-objects
   /// layout.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_ParametricEqualizerPreset___Proxy) obj;
         // The proxy reads its own properties and moves pos forward.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<ParametricEqualizerPreset> h = (DataList<ParametricEqualizerPreset>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (ParametricEqualizerPreset p in h)
         {
             // Each equalizer preset is written by the context after the count.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Throws for any method id.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;DspConfigItem&gt;; it writes a count-prefixed list of object entries.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_DspConfigItem___Proxy) obj;
         // Property reading is left to the proxy, which updates pos for the caller.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<DspConfigItem> h = (DataList<DspConfigItem>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (DspConfigItem p in h)
         {
             // Items are written through the context in list order.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // No method ids are valid here.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;RadianceFilter&gt;; same layout as the other object lists.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_RadianceFilter___Proxy) obj;
         // The proxy consumes bytes from r starting at pos.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<RadianceFilter> h = (DataList<RadianceFilter>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (RadianceFilter p in h)
         {
             // Each filter is written through the context after the count.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Filter lists expose no calls.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;SampleRateConversionRule&gt;; it writes the count and then each rule
   /// as an object entry.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SampleRateConversionRule___Proxy) obj;
         // Populate only casts and forwards; the proxy does the reading.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<SampleRateConversionRule> h = (DataList<SampleRateConversionRule>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (SampleRateConversionRule p in h)
         {
             // Rules are written through the context in enumeration order.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Any method id throws.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;SpeakerSetupRule&gt;; it uses the same count-then-objects layout.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SpeakerSetupRule___Proxy) obj;
         // pos is advanced by the proxy past the bytes it reads.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<SpeakerSetupRule> h = (DataList<SpeakerSetupRule>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (SpeakerSetupRule p in h)
         {
             // Each rule is written by the context after the count.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Speaker setup rule lists have no methods.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;EqualizerBand&gt;; bands are written as object entries.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy) obj;
         // The proxy reads the band list's properties and advances pos.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         // A list with n bands produces the integer n followed by n object entries.
         DataList<EqualizerBand> h = (DataList<EqualizerBand>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (EqualizerBand p in h)
         {
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Throws for every method id.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;PEQFilter&gt;; it writes a count-prefixed list of object entries.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQFilter___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQFilter___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQFilter___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQFilter___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQFilter___Proxy) obj;
         // The cast fails if obj is not the PEQFilter list proxy.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<PEQFilter> h = (DataList<PEQFilter>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (PEQFilter p in h)
         {
             // Filters are written through the context in list order.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // PEQ filter lists accept no calls.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;PEQChannel&gt;; same layout as the PEQFilter adapter.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQChannel___Proxy) obj;
         // The proxy reads its properties and moves pos forward.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<PEQChannel> h = (DataList<PEQChannel>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (PEQChannel p in h)
         {
             // Each PEQ channel is written through the context after the count.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // No method ids are valid for this list.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

   /// <summary>
   /// Adapter for DataList&lt;PEQRemixRule&gt;; it writes the count and then object entries through
   /// the context.
   /// </summary>
   public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Adapter : ITypeAdapter {
      private readonly IRemotingContext _cx;

      public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Adapter(IRemotingContext cx)
      {
         _cx = cx;
      }

      public object Create(long oid)
      {
         return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy(_cx, oid);
      }

      public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
      {
         Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy proxy =
            (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PEQRemixRule___Proxy) obj;
         // Reading is left to the proxy, which advances pos.
         proxy.Populate(props, initial, r, ref pos);
      }

      public void Serialize(object obj, Stream stream)
      {
         DataList<PEQRemixRule> h = (DataList<PEQRemixRule>) obj;
         RemotingUtils.WriteInteger(h.Count, stream);
         foreach (PEQRemixRule p in h)
         {
             // Remix rules are written in enumeration order after the count.
             _cx.PutObject(p, stream, false);
         }
      }

      public void Bind(object obj)
      {

      }

      public void Unbind(object obj)
      {

      }

      public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
      {
         // Every method id throws, as in each other adapter here.
         throw new MissingMethodException("unknown method id: " + methodid);
      }
   }

}
