/*
 * Holds the message classes for identifying albums and CD tables of contents: two request/result
 * pairs, plus the FileInfo, TrackResult and MetadataResult records nested inside them. A reader
 * fills a message in two ways. It calls SetField for scalar values and for each item of a repeated
 * scalar, and MakeObjectField for each nested message. It then calls Validate to check that
 * required fields were assigned. Serialize pushes the fields to an IMessageWriter in a fixed
 * order. Each class keeps a lazily created DynamicMessage for any field name it does not
 * recognise, and a bit mask, _setFlag0, recording which required fields have gone through their
 * setters.
 */
using Messaging;
/// <summary>
/// Identifier_sooschema
/// </summary>
public class Identifier_sooschema {
  public static void Register() {
  }
}

namespace Eldelin.Msg.Identifier {
  /// <summary>
  /// IdentifyAlbumRequest
  /// </summary>
  public class IdentifyAlbumRequest: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    /// <summary>
    /// Created only when an unrecognised name first arrives, in SetField's default branch or in
    /// MakeObjectField. While it stays null, every field seen so far was recognised, and
    /// HasUnknownFields relies on that.
    /// </summary>
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 is set by the RequestId setter and tested by Validate. No other field here has a bit
    /// because the rest are nullable or lists.
    /// </summary>
    private uint _setFlag0;
    private System.Guid _RequestId;
    /// <summary>
    /// Repeated field. It starts as an empty list rather than null, so Serialize, Clone, Validate
    /// and HasUnknownFields can iterate it without null checks.
    /// </summary>
    private System.Collections.Generic.List<FileInfo> _Files = new System.Collections.Generic.List<FileInfo>();
    /// <summary>
    /// Nullable so that "not given" can be told apart from false. Serialize omits the field while
    /// it is null.
    /// </summary>
    private System.Nullable<bool> _WithTrace;
    private string _Collection;
    private System.Nullable<bool> _ReturnTidal;
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public IdentifyAlbumRequest() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static IdentifyAlbumRequest Empty {
      // Returns the one instance held by the nested Singleton class, so every caller gets the same
      // object rather than a fresh one.
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        // Uses the runtime type, so for this class it yields
        // "Eldelin.Msg.Identifier.IdentifyAlbumRequest".
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        // Any field stored in the dynamic message counts as unknown. Otherwise each file is asked
        // in turn, and the first one reporting unknown fields ends the search with true.
        if (_dynamicmessage != null) {
          return true;
        }
        foreach (FileInfo subfield in _Files) {
          if (subfield.HasUnknownFields) {
            return true;
          }
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field RequestId
    /// </summary>
    public System.Guid RequestId {
      get {
        return _RequestId;
      }
      set {
        _RequestId = value;
        // Marks RequestId as assigned even when the value is Guid.Empty. Validate looks only at
        // this bit, never at the value.
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field Files
    /// </summary>
    public System.Collections.Generic.IList<FileInfo> Files {
      get {
        // Returns the live list, so callers adding to or removing from it change this message
        // directly.
        return _Files;
      }
      set {
        // Copies the items into a new list, so later changes to the caller's list do not reach
        // this message. A null value makes the List constructor throw ArgumentNullException.
        _Files = new System.Collections.Generic.List<FileInfo>(value);
      }
    }
    
    /// <summary>
    /// Message field WithTrace
    /// </summary>
    public System.Nullable<bool> WithTrace {
      get {
        return _WithTrace;
      }
      set {
        _WithTrace = value;
      }
    }
    
    /// <summary>
    /// Message field Collection
    /// </summary>
    public string Collection {
      get {
        return _Collection;
      }
      set {
        _Collection = value;
      }
    }
    
    /// <summary>
    /// Message field ReturnTidal
    /// </summary>
    public System.Nullable<bool> ReturnTidal {
      get {
        return _ReturnTidal;
      }
      set {
        _ReturnTidal = value;
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      // Dispatches on the first character before comparing full names. An empty name throws
      // IndexOutOfRangeException here. For example, "ReturnTidal" enters case 'R', misses
      // "RequestId" and matches the second test. "Rating" misses both and jumps to default.
      switch (name[0]) {
        case 'R':
          if (name == "RequestId") {
            // Unboxes directly, so a value of any other type throws InvalidCastException instead
            // of being converted.
            System.Guid RequestId_item = (System.Guid) value;
            RequestId = RequestId_item;
            break;
          }
          if (name == "ReturnTidal") {
            // The property is nullable, but the value is unboxed as bool, so a null value throws
            // here rather than clearing the field.
            bool ReturnTidal_item = (bool) value;
            ReturnTidal = ReturnTidal_item;
            break;
          }
          goto default;
        case 'F':
          if (name == "Files") {
            // Each call appends one element, so a repeated field arrives as one SetField call per
            // item, in list order.
            FileInfo Files_item = (FileInfo) value;
            _Files.Add(Files_item);
            break;
          }
          goto default;
        case 'W':
          if (name == "WithTrace") {
            bool WithTrace_item = (bool) value;
            WithTrace = WithTrace_item;
            break;
          }
          goto default;
        case 'C':
          if (name == "Collection") {
            string Collection_item = (string) value;
            Collection = Collection_item;
            break;
          }
          goto default;
        default:
          // Names that match no known field are kept rather than dropped. They survive Clone and
          // are written back by Serialize after the known fields.
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      IdentifyAlbumRequest copy = new IdentifyAlbumRequest();
      // Goes through the setter, so the copy's RequestId bit in _setFlag0 is set by this
      // assignment.
      copy.RequestId = this.RequestId;
      foreach (FileInfo subitem in this._Files) {
        // Each file is cloned on its own, so the copy shares no FileInfo objects with this
        // message.
        copy.Files.Add((FileInfo) subitem.Clone());
      }
      copy.WithTrace = this.WithTrace;
      copy.Collection = this.Collection;
      copy.ReturnTidal = this.ReturnTidal;
      if (_dynamicmessage != null) {
        // Unknown fields are cloned too, so the copy serializes the same extra data.
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      // RequestId is always written, then the Files array, then each optional field only when
      // non-null, and unknown fields last. BeginArray and EndArray are written even when Files is
      // empty.
      writer.WriteField("RequestId", this._RequestId);
      writer.BeginArray("Files");
      foreach (FileInfo subitem in this._Files) {
        writer.WriteObject("Files", subitem);
      }
      writer.EndArray("Files");
      // Null means not given, so nothing is written rather than a null value.
      if (this._WithTrace != null) {
        writer.WriteField("WithTrace", (bool) this._WithTrace);
      }
      if (this._Collection != null) {
        writer.WriteField("Collection", this._Collection);
      }
      if (this._ReturnTidal != null) {
        writer.WriteField("ReturnTidal", (bool) this._ReturnTidal);
      }
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      // Appends a new empty FileInfo and returns it, so the caller fills it in place after it is
      // already in the list. Any other name goes to the dynamic message, which is created if
      // needed.
      if (name == "Files") {
        FileInfo Files_item = new FileInfo();
        this._Files.Add(Files_item);
        return Files_item;
      }
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      // Only bit 0x1 is checked, so RequestId must have been assigned through its setter or
      // through SetField.
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/RequestId is missing", prefix));
      }
      int count_Files = 0;
      foreach (FileInfo subfield in this._Files) {
        // Builds an indexed path for error messages. With prefix "Req", the first file is
        // validated under "Req[0]/Files", so a missing file id is reported as "Non-nullable field
        // Req[0]/Files/FileId is missing".
        subfield.Validate(prefix + "[" + count_Files + "]/Files");
        ++count_Files;
      }
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _RequestId = default(System.Guid);
      // Empties the existing list in place instead of replacing it, so references obtained earlier
      // from Files see the cleared list.
      _Files.Clear();
      _WithTrace = default(System.Nullable<bool>);
      _Collection = null;
      _ReturnTidal = default(System.Nullable<bool>);
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      /// <summary>
      /// The static initializer runs once, when Singleton is first used, so Empty returns this same
      /// object for the life of the process.
      /// </summary>
      public static IdentifyAlbumRequest Instance = new IdentifyAlbumRequest();
    }
  }
  /// <summary>
  /// IdentifyAlbumResult
  /// </summary>
  public class IdentifyAlbumResult: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    /// <summary>
    /// Holds fields whose names SetField or MakeObjectField did not recognise. It is also passed by
    /// reference to EnumHelper when IdentifyStatus is parsed.
    /// </summary>
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 records that IdentifyStatus was assigned. Without it, the enum's default value could
    /// not be told apart from a value that was actually received.
    /// </summary>
    private uint _setFlag0;
    private IdentifyStatus _IdentifyStatus;
    private System.Collections.Generic.List<TrackResult> _Tracks = new System.Collections.Generic.List<TrackResult>();
    private System.Collections.Generic.List<MetadataResult> _Metadata = new System.Collections.Generic.List<MetadataResult>();
    private string _Trace;
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public IdentifyAlbumResult() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static IdentifyAlbumResult Empty {
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        // Checks the dynamic message first, then every track, then every metadata entry. It
        // returns true at the first hit, so an unknown field anywhere in the tree is reported.
        if (_dynamicmessage != null) {
          return true;
        }
        foreach (TrackResult subfield in _Tracks) {
          if (subfield.HasUnknownFields) {
            return true;
          }
        }
        foreach (MetadataResult subfield in _Metadata) {
          if (subfield.HasUnknownFields) {
            return true;
          }
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field IdentifyStatus
    /// </summary>
    public IdentifyStatus IdentifyStatus {
      get {
        return _IdentifyStatus;
      }
      set {
        _IdentifyStatus = value;
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field Tracks
    /// </summary>
    public System.Collections.Generic.IList<TrackResult> Tracks {
      get {
        return _Tracks;
      }
      set {
        // Copies into a new list, as for the other repeated fields. A null value throws
        // ArgumentNullException from the List constructor.
        _Tracks = new System.Collections.Generic.List<TrackResult>(value);
      }
    }
    
    /// <summary>
    /// Message field Metadata
    /// </summary>
    public System.Collections.Generic.IList<MetadataResult> Metadata {
      get {
        return _Metadata;
      }
      set {
        _Metadata = new System.Collections.Generic.List<MetadataResult>(value);
      }
    }
    
    /// <summary>
    /// Message field Trace
    /// </summary>
    public string Trace {
      get {
        return _Trace;
      }
      set {
        _Trace = value;
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      switch (name[0]) {
        case 'I':
          if (name == "IdentifyStatus") {
            // Parsing goes through EnumHelper, which receives _dynamicmessage by reference and can
            // therefore create or replace it. The parsed value is then assigned through the
            // property, so the required bit is set.
            IdentifyStatus IdentifyStatus_item = (IdentifyStatus) Messaging.EnumHelper.SetFieldParse(name, typeof(IdentifyStatus), value, ref _dynamicmessage);
            this.IdentifyStatus = IdentifyStatus_item;
            break;
          }
          goto default;
        case 'T':
          // Case 'T' serves both "Tracks" and "Trace". "Tracks" appends one item per call, while
          // "Trace" replaces the whole string.
          if (name == "Tracks") {
            TrackResult Tracks_item = (TrackResult) value;
            _Tracks.Add(Tracks_item);
            break;
          }
          if (name == "Trace") {
            string Trace_item = (string) value;
            Trace = Trace_item;
            break;
          }
          goto default;
        case 'M':
          if (name == "Metadata") {
            // Appends one metadata entry per call, in the order the values arrive.
            MetadataResult Metadata_item = (MetadataResult) value;
            _Metadata.Add(Metadata_item);
            break;
          }
          goto default;
        default:
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      IdentifyAlbumResult copy = new IdentifyAlbumResult();
      copy.IdentifyStatus = this.IdentifyStatus;
      foreach (TrackResult subitem in this._Tracks) {
        copy.Tracks.Add((TrackResult) subitem.Clone());
      }
      foreach (MetadataResult subitem in this._Metadata) {
        copy.Metadata.Add((MetadataResult) subitem.Clone());
      }
      copy.Trace = this.Trace;
      if (_dynamicmessage != null) {
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      // The status is written as its name. When that name is "Messaging_Unknown", the field is
      // left out entirely.
      if (this._IdentifyStatus.ToString() != "Messaging_Unknown") {
        writer.WriteField("IdentifyStatus", this._IdentifyStatus.ToString());
      }
      // Both arrays are written with Begin and End markers even when empty, and each item is
      // handed to the writer as a nested object.
      writer.BeginArray("Tracks");
      foreach (TrackResult subitem in this._Tracks) {
        writer.WriteObject("Tracks", subitem);
      }
      writer.EndArray("Tracks");
      writer.BeginArray("Metadata");
      foreach (MetadataResult subitem in this._Metadata) {
        writer.WriteObject("Metadata", subitem);
      }
      writer.EndArray("Metadata");
      if (this._Trace != null) {
        writer.WriteField("Trace", this._Trace);
      }
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      // For either list, a new empty item is appended and returned, and the caller fills it after
      // it is already in place.
      if (name == "Tracks") {
        TrackResult Tracks_item = new TrackResult();
        this._Tracks.Add(Tracks_item);
        return Tracks_item;
      }
      if (name == "Metadata") {
        MetadataResult Metadata_item = new MetadataResult();
        this._Metadata.Add(Metadata_item);
        return Metadata_item;
      }
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      // IdentifyStatus is the only required field here. Tracks and Metadata may be empty, and each
      // item is validated under its own indexed path, for example "Res[2]/Tracks".
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/IdentifyStatus is missing", prefix));
      }
      int count_Tracks = 0;
      foreach (TrackResult subfield in this._Tracks) {
        subfield.Validate(prefix + "[" + count_Tracks + "]/Tracks");
        ++count_Tracks;
      }
      int count_Metadata = 0;
      foreach (MetadataResult subfield in this._Metadata) {
        subfield.Validate(prefix + "[" + count_Metadata + "]/Metadata");
        ++count_Metadata;
      }
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _IdentifyStatus = Eldelin.Msg.Identifier.IdentifyStatus.Identified;
      _Tracks.Clear();
      _Metadata.Clear();
      _Trace = null;
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      public static IdentifyAlbumResult Instance = new IdentifyAlbumResult();
    }
  }
  /// <summary>
  /// IdentifyTocRequest
  /// </summary>
  public class IdentifyTocRequest: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 is set by the RequestId setter. The Toc list needs no bit because an empty list is
    /// allowed.
    /// </summary>
    private uint _setFlag0;
    private System.Guid _RequestId;
    /// <summary>
    /// Plain integers, so Clone copies values and no item needs its own validation.
    /// </summary>
    private System.Collections.Generic.List<int> _Toc = new System.Collections.Generic.List<int>();
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public IdentifyTocRequest() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static IdentifyTocRequest Empty {
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        // This class has no nested messages, so only the dynamic message can hold unknown fields.
        if (_dynamicmessage != null) {
          return true;
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field RequestId
    /// </summary>
    public System.Guid RequestId {
      get {
        return _RequestId;
      }
      set {
        _RequestId = value;
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field Toc
    /// </summary>
    public System.Collections.Generic.IList<int> Toc {
      get {
        return _Toc;
      }
      set {
        _Toc = new System.Collections.Generic.List<int>(value);
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      switch (name[0]) {
        case 'R':
          if (name == "RequestId") {
            System.Guid RequestId_item = (System.Guid) value;
            RequestId = RequestId_item;
            break;
          }
          goto default;
        case 'T':
          if (name == "Toc") {
            // Each call appends one integer, so a list of n values arrives as n calls in order. A
            // value that is not a boxed int throws InvalidCastException.
            int Toc_item = (int) value;
            _Toc.Add(Toc_item);
            break;
          }
          goto default;
        default:
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      IdentifyTocRequest copy = new IdentifyTocRequest();
      copy.RequestId = this.RequestId;
      // Integers are copied by value, so the loop alone gives the copy an independent list.
      foreach (int subitem in this._Toc) {
        copy.Toc.Add(subitem);
      }
      if (_dynamicmessage != null) {
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      writer.WriteField("RequestId", this._RequestId);
      writer.BeginArray("Toc");
      foreach (int subitem in this._Toc) {
        // Each integer is written with WriteField under the array's name, whereas object arrays
        // use WriteObject.
        writer.WriteField("Toc", subitem);
      }
      writer.EndArray("Toc");
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      // No field of this class is a nested message, so every name goes to the dynamic message.
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      // Only RequestId is required, so a request with an empty Toc passes.
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/RequestId is missing", prefix));
      }
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _RequestId = default(System.Guid);
      _Toc.Clear();
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      public static IdentifyTocRequest Instance = new IdentifyTocRequest();
    }
  }
  /// <summary>
  /// IdentifyTocResult
  /// </summary>
  public class IdentifyTocResult: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 is set by the Success setter, so an explicitly assigned false counts as present,
    /// while a false that was never assigned fails Validate.
    /// </summary>
    private uint _setFlag0;
    private bool _Success;
    private System.Collections.Generic.List<CdTags> _TrackTags = new System.Collections.Generic.List<CdTags>();
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public IdentifyTocResult() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static IdentifyTocResult Empty {
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        if (_dynamicmessage != null) {
          return true;
        }
        // Only the TrackTags items can carry nested unknown fields besides this message's own
        // dynamic message.
        foreach (CdTags subfield in _TrackTags) {
          if (subfield.HasUnknownFields) {
            return true;
          }
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field Success
    /// </summary>
    public bool Success {
      get {
        return _Success;
      }
      set {
        _Success = value;
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field TrackTags
    /// </summary>
    public System.Collections.Generic.IList<CdTags> TrackTags {
      get {
        return _TrackTags;
      }
      set {
        _TrackTags = new System.Collections.Generic.List<CdTags>(value);
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      switch (name[0]) {
        case 'S':
          if (name == "Success") {
            bool Success_item = (bool) value;
            Success = Success_item;
            break;
          }
          goto default;
        case 'T':
          if (name == "TrackTags") {
            // Appends one CdTags per call, so the list keeps the arrival order.
            CdTags TrackTags_item = (CdTags) value;
            _TrackTags.Add(TrackTags_item);
            break;
          }
          goto default;
        default:
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      IdentifyTocResult copy = new IdentifyTocResult();
      copy.Success = this.Success;
      foreach (CdTags subitem in this._TrackTags) {
        // Each CdTags is cloned, so edits to the copy's tags do not affect this message.
        copy.TrackTags.Add((CdTags) subitem.Clone());
      }
      if (_dynamicmessage != null) {
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      // Success is always written, even as false, followed by the TrackTags array.
      writer.WriteField("Success", this._Success);
      writer.BeginArray("TrackTags");
      foreach (CdTags subitem in this._TrackTags) {
        writer.WriteObject("TrackTags", subitem);
      }
      writer.EndArray("TrackTags");
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      // Appends a new empty CdTags and returns it for the caller to fill in place.
      if (name == "TrackTags") {
        CdTags TrackTags_item = new CdTags();
        this._TrackTags.Add(TrackTags_item);
        return TrackTags_item;
      }
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/Success is missing", prefix));
      }
      int count_TrackTags = 0;
      foreach (CdTags subfield in this._TrackTags) {
        // With prefix "Toc", the second item is validated under "Toc[1]/TrackTags", and any error
        // it raises names that path.
        subfield.Validate(prefix + "[" + count_TrackTags + "]/TrackTags");
        ++count_TrackTags;
      }
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _Success = false;
      _TrackTags.Clear();
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      public static IdentifyTocResult Instance = new IdentifyTocResult();
    }
  }
  /// <summary>
  /// FileInfo
  /// </summary>
  public class FileInfo: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 covers FileId. Tags has no bit because Validate checks it for null instead.
    /// </summary>
    private uint _setFlag0;
    private System.Sooid _FileId;
    private Tags _Tags;
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public FileInfo() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static FileInfo Empty {
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        if (_dynamicmessage != null) {
          return true;
        }
        // Tags may be null before validation, so it is consulted only when present.
        if (_Tags != null) {
          if (_Tags.HasUnknownFields) {
            return true;
          }
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field FileId
    /// </summary>
    public System.Sooid FileId {
      get {
        return _FileId;
      }
      set {
        _FileId = value;
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field Tags
    /// </summary>
    public Tags Tags {
      get {
        return _Tags;
      }
      set {
        _Tags = value;
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      switch (name[0]) {
        case 'F':
          if (name == "FileId") {
            System.Sooid FileId_item = (System.Sooid) value;
            FileId = FileId_item;
            break;
          }
          goto default;
        case 'T':
          if (name == "Tags") {
            Tags Tags_item = (Tags) value;
            // Replaces any Tags already held, rather than merging into it.
            this.Tags = Tags_item;
            break;
          }
          goto default;
        default:
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      FileInfo copy = new FileInfo();
      copy.FileId = this.FileId;
      // Deep-copies Tags when present, and a null Tags stays null in the copy.
      copy.Tags = this.Tags == null ? null : (Tags) this.Tags.Clone();
      if (_dynamicmessage != null) {
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      writer.WriteField("FileId", this._FileId);
      writer.WriteObject("Tags", this._Tags);
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      // Replaces any existing Tags with a new empty instance and returns it, so the caller fills
      // the object now owned by this FileInfo.
      if (name == "Tags") {
        _Tags = new Tags();
        return _Tags;
      }
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/FileId is missing", prefix));
      }
      // Tags is required. A null value fails here before its own Validate runs under the path
      // prefix + "/Tags".
      if (_Tags == null) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/Tags is missing", prefix));
      }
      _Tags.Validate(prefix + "/Tags");
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _FileId = default(System.Sooid);
      _Tags = null;
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      public static FileInfo Instance = new FileInfo();
    }
  }
  /// <summary>
  /// TrackResult
  /// </summary>
  public class TrackResult: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bits used here: 0x1 for FileId, 0x2 for TrackId, 0x4 for ContentHash. If only FileId and
    /// ContentHash are assigned, the mask is 0x5, so Validate passes the first test and throws for
    /// TrackId.
    /// </summary>
    private uint _setFlag0;
    private System.Sooid _FileId;
    private System.Sooid _TrackId;
    private long _ContentHash;
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public TrackResult() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static TrackResult Empty {
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        // TrackResult has no nested messages, so only its own dynamic message can make this true.
        if (_dynamicmessage != null) {
          return true;
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field FileId
    /// </summary>
    public System.Sooid FileId {
      get {
        return _FileId;
      }
      set {
        _FileId = value;
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field TrackId
    /// </summary>
    public System.Sooid TrackId {
      get {
        return _TrackId;
      }
      set {
        _TrackId = value;
        _setFlag0 |= (uint)0x2;
      }
    }
    
    /// <summary>
    /// Message field ContentHash
    /// </summary>
    public long ContentHash {
      get {
        return _ContentHash;
      }
      set {
        _ContentHash = value;
        _setFlag0 |= (uint)0x4;
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      // Each of the three known names has a distinct first letter, so every case tests at most one
      // name before falling to default.
      switch (name[0]) {
        case 'F':
          if (name == "FileId") {
            System.Sooid FileId_item = (System.Sooid) value;
            FileId = FileId_item;
            break;
          }
          goto default;
        case 'T':
          if (name == "TrackId") {
            System.Sooid TrackId_item = (System.Sooid) value;
            TrackId = TrackId_item;
            break;
          }
          goto default;
        case 'C':
          if (name == "ContentHash") {
            // The value must be a boxed long. A boxed int throws InvalidCastException rather than
            // widening.
            long ContentHash_item = (long) value;
            ContentHash = ContentHash_item;
            break;
          }
          goto default;
        default:
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      TrackResult copy = new TrackResult();
      copy.FileId = this.FileId;
      copy.TrackId = this.TrackId;
      copy.ContentHash = this.ContentHash;
      if (_dynamicmessage != null) {
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      // All three fields are always written, in declaration order, because none of them is
      // nullable.
      writer.WriteField("FileId", this._FileId);
      writer.WriteField("TrackId", this._TrackId);
      writer.WriteField("ContentHash", this._ContentHash);
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      // Checks run in order FileId, TrackId, ContentHash. The first missing field throws, so one
      // call reports at most one missing field.
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/FileId is missing", prefix));
      }
      if ((_setFlag0 & 0x2) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/TrackId is missing", prefix));
      }
      if ((_setFlag0 & 0x4) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/ContentHash is missing", prefix));
      }
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _FileId = default(System.Sooid);
      _TrackId = default(System.Sooid);
      _ContentHash = default(long);
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      public static TrackResult Instance = new TrackResult();
    }
  }
  /// <summary>
  /// MetadataResult
  /// </summary>
  public class MetadataResult: Messaging.IMessage, System.ICloneable, Messaging.IReportsUnknownFields {
    private Messaging.DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 covers ObjectId and bit 0x2 covers ContentHash. ObjectType is nullable and has no
    /// bit.
    /// </summary>
    private uint _setFlag0;
    private System.Sooid _ObjectId;
    private long _ContentHash;
    private System.Nullable<Eldelin.Msg.Metadata.MetadataObjectType> _ObjectType;
    
    /// <summary>
    /// Create a new Empty instance (its fields are all defaults)
    /// </summary>
    public MetadataResult() {
    }
    
    /// <summary>
    /// Instance of this type that's empty (its fields are all defaults)
    /// </summary>
    public static MetadataResult Empty {
      get {
        return Singleton.Instance;
      }
    }
    
    /// <summary>
    /// Full name of this message object type
    /// </summary>
    public string MessageTypeName {
      get {
        return GetType().FullName;
      }
    }
    
    
    public bool HasUnknownFields {
      get {
        if (_dynamicmessage != null) {
          return true;
        }
        return false;
      }
    }
    
    /// <summary>
    /// Message field ObjectId
    /// </summary>
    public System.Sooid ObjectId {
      get {
        return _ObjectId;
      }
      set {
        _ObjectId = value;
        _setFlag0 |= (uint)0x1;
      }
    }
    
    /// <summary>
    /// Message field ContentHash
    /// </summary>
    public long ContentHash {
      get {
        return _ContentHash;
      }
      set {
        _ContentHash = value;
        _setFlag0 |= (uint)0x2;
      }
    }
    
    /// <summary>
    /// Message field ObjectType
    /// </summary>
    public System.Nullable<Eldelin.Msg.Metadata.MetadataObjectType> ObjectType {
      get {
        return _ObjectType;
      }
      set {
        _ObjectType = value;
      }
    }
    
    public override string ToString() {
      return Messaging.StringMessageWriter.MessageToStringForLog(this);
    }
    
    public void SetField(string name, object value) {
      switch (name[0]) {
        case 'O':
          if (name == "ObjectId") {
            System.Sooid ObjectId_item = (System.Sooid) value;
            ObjectId = ObjectId_item;
            break;
          }
          if (name == "ObjectType") {
            // Parsed through EnumHelper, like IdentifyStatus, and then stored as a nullable
            // through the property.
            Eldelin.Msg.Metadata.MetadataObjectType ObjectType_item = (Eldelin.Msg.Metadata.MetadataObjectType) Messaging.EnumHelper.SetFieldParse(name, typeof(Eldelin.Msg.Metadata.MetadataObjectType), value, ref _dynamicmessage);
            ObjectType = ObjectType_item;
            break;
          }
          goto default;
        case 'C':
          if (name == "ContentHash") {
            long ContentHash_item = (long) value;
            ContentHash = ContentHash_item;
            break;
          }
          goto default;
        default:
          if (_dynamicmessage == null) {
            _dynamicmessage = new Messaging.DynamicMessage();
          }
          _dynamicmessage.SetField(name, value);
          break;
      }
    }
    
    /// <summary>Clone (IMessage)</summary>
    public object Clone() {
      MetadataResult copy = new MetadataResult();
      copy.ObjectId = this.ObjectId;
      copy.ContentHash = this.ContentHash;
      copy.ObjectType = this.ObjectType;
      if (_dynamicmessage != null) {
        copy._dynamicmessage = (Messaging.DynamicMessage)_dynamicmessage.Clone();
      }
      return copy;
    }
    
    /// <summary>Serialize (IMessage)</summary>
    public void Serialize(Messaging.IMessageWriter writer) {
      writer.WriteField("ObjectId", this._ObjectId);
      writer.WriteField("ContentHash", this._ContentHash);
      // ObjectType is written only when it is set and its name is not "Messaging_Unknown".
      // Otherwise the field is omitted.
      if (this._ObjectType != null) {
        if (this._ObjectType.Value.ToString() != "Messaging_Unknown") {
          writer.WriteField("ObjectType", this._ObjectType.Value.ToString());
        }
      }
      if (_dynamicmessage != null) {
        _dynamicmessage.Serialize(writer);
      }
    }
    
    public Messaging.IMessage MakeObjectField(string name) {
      if (_dynamicmessage == null) {
        _dynamicmessage = new Messaging.DynamicMessage();
      }
      return _dynamicmessage.MakeObjectField(name);
    }
    
    public void Validate(string prefix) {
      // ObjectType is optional, so only the two required bits are tested, ObjectId first.
      if ((_setFlag0 & 0x1) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/ObjectId is missing", prefix));
      }
      if ((_setFlag0 & 0x2) == 0) {
        throw new System.FormatException(string.Format("Non-nullable field {0}/ContentHash is missing", prefix));
      }
    }
    
    /// <summary>Clear (IMessage)</summary>
    public void Clear() {
      _ObjectId = default(System.Sooid);
      _ContentHash = default(long);
      // Resetting to the nullable's default leaves ObjectType null, so Serialize will omit it.
      _ObjectType = default(System.Nullable<Eldelin.Msg.Metadata.MetadataObjectType>);
    }
    
    /// <summary>
    /// Singleton implementation, for Empty
    /// </summary>
    internal class Singleton {
      private Singleton() {
      }
      
      /// <summary>
      /// Created once, on first use of Singleton, and returned by Empty on every call.
      /// </summary>
      public static MetadataResult Instance = new MetadataResult();
    }
  }
  
}
