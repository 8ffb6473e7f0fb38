/*
 * Defines small message types that share one pattern. Each can write itself to a binary stream and
 * read itself back from a byte array at a moving position. Each can also write named fields to an
 * IMessageWriter, set fields by name, deep-copy itself and check its required fields. Names that
 * match no declared field go to a DynamicMessage created on first use, which makes
 * HasUnknownFields true and is serialized and cloned along with the known fields. Int fields
 * record assignment in a _setFlag0 bitmask so Validate can tell an unset field from zero, while
 * reference fields count as missing when null. DateTime is the shared time value, held by
 * TimeStamp and converted to and from System.DateTime and Zalsabex date types.
 */
using System;
using System.IO;
using Zalsabex;
using Messaging;

namespace Eldelin.Msg.Common {
/// <summary>
/// Has no declared fields, so its binary form is always empty. Every name given to SetField or
/// MakeObjectField lands in the dynamic message, and such fields reach only IMessageWriter output,
/// never the stream.
/// </summary>
public class Pong : IMutedMessage, IBinaryMessage {
 public Pong() {}
 /// <summary>
 /// TypeId and SchemaId are fixed per class. Each class here returns a different TypeId, and all
 /// return SchemaId 1.
 /// </summary>
 public virtual int TypeId { get { return 23; } }
 public virtual int SchemaId { get { return 1; } }
 /// <summary>
 /// Returns one shared instance held by the nested Singleton class, so a change made through Empty
 /// is seen by every other caller of Empty.
 /// </summary>
 public static Pong Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 /// <summary>
 /// Becomes true as soon as any name has been routed to the dynamic message, whether by SetField or
 /// by MakeObjectField.
 /// </summary>
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public virtual void Serialize(Stream s) {}
 public virtual void Deserialize(byte[] r, ref int pos) {}
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 /// <summary>
 /// name[0] is read before anything else, so an empty name throws IndexOutOfRangeException before a
 /// dynamic message is created.
 /// </summary>
 public void SetField(string name, object value) {
  char prefix = name[0];
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 /// <summary>
 /// The copy shares nothing with the source, because the dynamic fields are cloned rather than
 /// referenced.
 /// </summary>
 public object Clone() {
  Pong retv = new Pong();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// Only dynamic fields exist to write, so a Pong with none set gives the writer nothing.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() {}
 /// <summary>
 /// The private constructor means this class is never instantiated; it exists only to hold the
 /// static Instance behind Empty.
 /// </summary>
 internal class Singleton {
  private Singleton() {}
  public static Pong Instance = new Pong();
 }
}
/// <summary>
/// Carries an optional text Message and an optional nested message Data of any type. Both may be
/// null on the wire and in Validate.
/// </summary>
public class SuccessResponse : IBinaryMessage {
 public SuccessResponse(string m)  { Message=m;  }
 public SuccessResponse() {}
 public virtual int TypeId { get { return 10; } }
 public virtual int SchemaId { get { return 1; } }
 public static SuccessResponse Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 /// <summary>
 /// Also asks UnknownFields.In about the nested Data, so unknown fields inside the payload make
 /// this message report them too.
 /// </summary>
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; if (UnknownFields.In(_Data)) { return true; }; return false; } }
 private string _Message;
 public string Message { get { return _Message; } set { _Message = value; } }
 private IMessage _Data;
 public IMessage Data { get { return _Data; } set { _Data = value; } }
 /// <summary>
 /// Writes Message and then Data. Deserialize must read in the same order, because the byte layout
 /// has no field names.
 /// </summary>
 public virtual void Serialize(Stream s) {
  BinaryMessageUtils.WriteOptionalString(Message, s);
  BinaryMessageUtils.WriteOptionalMessage(Data, s);
 }
 /// <summary>
 /// Each read advances pos past the bytes it consumed, so the second read starts where the first
 /// ended and the caller's pos ends just past this message.
 /// </summary>
 public virtual void Deserialize(byte[] r, ref int pos) {
  Message = BinaryMessageUtils.ReadOptionalString(r, ref pos);
  Data = BinaryMessageUtils.ReadOptionalMessage(r, ref pos);
 }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  // Dispatch uses the first character and then an exact name compare. A name sharing the letter
  // but not matching, such as "Mode", falls through by goto default into the dynamic message. A
  // value of the wrong type makes the cast throw InvalidCastException.
  switch (prefix) {
   case 'M': if (name == "Message") { string new_value = (string)value; Message = new_value; return; } goto default;
   case 'D': if (name == "Data") { IMessage new_value = (IMessage)value; Data = new_value; return; } goto default;
   default: if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }; _dynamicmessage.SetField(name, value); break;
  }
 }
 public object Clone() {
  SuccessResponse retv = new SuccessResponse();
  retv.Message = Message;
  // Data is deep-copied through ICloneable, while the Message string is shared, since strings are
  // immutable.
  if (_Data != null) { retv.Data = (IMessage)((ICloneable)Data).Clone(); }
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  // Null fields are skipped entirely rather than written as null.
  if (_Message != null) { writer.WriteField("Message", _Message); }
  if (_Data != null) { writer.WriteMessage("Data", _Data); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 /// <summary>
 /// "Data" is typed only as IMessage, so no concrete object can be built for it and null is
 /// returned. Any other name gets a nested object created inside the dynamic message.
 /// </summary>
 public IMessage MakeObjectField(string name) {
  switch (name) {
   case "Data": return null;
   default:
    if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
    return _dynamicmessage.MakeObjectField(name);
  }
 }
 public void Validate(string prefix) {}
 /// <summary>
 /// Resets only the declared fields; dynamic fields already set stay in place.
 /// </summary>
 public void Clear() { _Message = null; _Data = null; }
 internal class Singleton {
  private Singleton() {}
  public static SuccessResponse Instance = new SuccessResponse();
 }
}
/// <summary>
/// Same shape as SuccessResponse, but Message is required: it uses the non-optional string
/// encoding, and Validate rejects a null Message.
/// </summary>
public class ErrorResponse : IBinaryMessage {
 public ErrorResponse(string m)  { Message=m;  }
 public ErrorResponse() {}
 public virtual int TypeId { get { return 11; } }
 public virtual int SchemaId { get { return 1; } }
 public static ErrorResponse Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; if (UnknownFields.In(_Data)) { return true; }; return false; } }
 private string _Message;
 public string Message { get { return _Message; } set { _Message = value; } }
 private IMessage _Data;
 public IMessage Data { get { return _Data; } set { _Data = value; } }
 public virtual void Serialize(Stream s) {
  // The non-optional string encoding gives a different byte layout from SuccessResponse's optional
  // one, so readers must pair it with ReadString.
  BinaryMessageUtils.WriteString(Message, s);
  BinaryMessageUtils.WriteOptionalMessage(Data, s);
 }
 public virtual void Deserialize(byte[] r, ref int pos) {
  Message = BinaryMessageUtils.ReadString(r, ref pos);
  Data = BinaryMessageUtils.ReadOptionalMessage(r, ref pos);
 }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  switch (prefix) {
   case 'M': if (name == "Message") { string new_value = (string)value; Message = new_value; return; } goto default;
   case 'D': if (name == "Data") { IMessage new_value = (IMessage)value; Data = new_value; return; } goto default;
   default: if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }; _dynamicmessage.SetField(name, value); break;
  }
 }
 public object Clone() {
  ErrorResponse retv = new ErrorResponse();
  retv.Message = Message;
  if (_Data != null) { retv.Data = (IMessage)((ICloneable)Data).Clone(); }
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  // Message is written without a null check, unlike SuccessResponse, so the writer receives the
  // field even when it is null.
  writer.WriteField("Message", _Message);
  if (_Data != null) { writer.WriteMessage("Data", _Data); }
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  switch (name) {
   case "Data": return null;
   default:
    if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
    return _dynamicmessage.MakeObjectField(name);
  }
 }
 /// <summary>
 /// prefix builds a field path for the error; with prefix "root" the message reads "Non-nullable
 /// field root/Message is missing".
 /// </summary>
 public void Validate(string prefix) {
  if (_Message == null) { throw new System.FormatException(String.Format("Non-nullable field {0}/Message is missing", prefix)); }
 }
 public void Clear() { _Message = null; _Data = null; }
 internal class Singleton {
  private Singleton() {}
  public static ErrorResponse Instance = new ErrorResponse();
 }
}
/// <summary>
/// Holds an absolute Time and a relative SecondsAgo, and its non-default constructors derive one
/// from the other at construction. The two are not kept in step after that.
/// </summary>
public class TimeStamp : IBinaryMessage {
 /// <summary>
 /// Sets Time to the current local time minus SecondsAgo. For example, SecondsAgo 90 at 12:00:00
 /// gives 11:58:30. Milliseconds are dropped by FromLocalDateTime.
 /// </summary>
 public void MakeLocal() { Time = DateTime.FromLocalDateTime(System.DateTime.Now.Subtract(new System.TimeSpan(0, 0, SecondsAgo))); }
 /// <summary>
 /// SecondsAgo is Now minus Time in whole seconds, truncated by the int cast, so 90.7 seconds gives
 /// 90 and a future Time gives a negative count. The absolute constructors set Time before calling
 /// MakeSecondsAgo, which reads it. The int constructor goes the other way, setting SecondsAgo and
 /// then calling MakeLocal.
 /// </summary>
 public void MakeSecondsAgo() { SecondsAgo = (int)System.DateTime.Now.Subtract((Time.ToLocalDateTime())).TotalSeconds; } public TimeStamp(Zalsabex.NullDateTime d) { Time = new DateTime(d); MakeSecondsAgo(); } public TimeStamp(System.DateTime d) { Time = DateTime.FromLocalDateTime(d); MakeSecondsAgo(); } public TimeStamp(DateTime d) { Time = d; MakeSecondsAgo(); }  public TimeStamp(int secondsago)  { SecondsAgo=secondsago;  MakeLocal();  }
 public TimeStamp() {}
 public virtual int TypeId { get { return 1; } }
 public virtual int SchemaId { get { return 1; } }
 public static TimeStamp Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 /// <summary>
 /// Also reports unknown fields found in the nested Time.
 /// </summary>
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; if (_Time!=null && _Time.HasUnknownFields) { return true; }; return false; } }
 /// <summary>
 /// Bit 1 records that SecondsAgo was assigned, even with 0. Time has no bit and counts as missing
 /// when null.
 /// </summary>
 uint _setFlag0;
 private int _SecondsAgo;
 public int SecondsAgo { get { return _SecondsAgo; } set { _SecondsAgo = value; _setFlag0|=1; } }
 private DateTime _Time;
 public DateTime Time { get { return _Time; } set { _Time = value; } }
 public virtual void Serialize(Stream s) {
  BinaryMessageUtils.WriteInteger(SecondsAgo, s);
  BinaryMessageUtils.WriteObject(Time, s);
 }
 public virtual void Deserialize(byte[] r, ref int pos) {
  SecondsAgo = BinaryMessageUtils.ReadInteger(r, ref pos);
  // The arguments 1 and 2 equal DateTime's SchemaId and TypeId, and the result is cast to this
  // file's DateTime.
  Time = (DateTime)BinaryMessageUtils.ReadObject(1, 2, "Eldelin.Msg.Common.DateTime", r, ref pos);
 }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  switch (prefix) {
   case 'S': if (name == "SecondsAgo") { int new_value = (int)value; SecondsAgo = new_value; return; } goto default;
   case 'T': if (name == "Time") { DateTime new_value = (DateTime)value; Time = new_value; return; } goto default;
   default: if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }; _dynamicmessage.SetField(name, value); break;
  }
 }
 public object Clone() {
  TimeStamp retv = new TimeStamp();
  retv.SecondsAgo = SecondsAgo;
  retv.Time = (DateTime)Time.Clone();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("SecondsAgo", _SecondsAgo);
  writer.WriteObject("Time", _Time);
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  switch (name) {
   // Replaces any existing Time with a new empty DateTime and returns that same object, so filling
   // the returned object fills this message's Time.
   case "Time": _Time = new DateTime(); return _Time;
   default:
    if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
    return _dynamicmessage.MakeObjectField(name);
  }
 }
 public void Validate(string prefix) {
  // After its own checks, Validate calls Time's Validate with the path extended by "/Time". A
  // missing Hour is therefore reported as "prefix/Time/Hour".
  if ((_setFlag0 & 1) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/SecondsAgo is missing", prefix)); }
  if (_Time == null) { throw new System.FormatException(String.Format("Non-nullable field {0}/Time is missing", prefix)); } _Time.Validate(prefix+"/Time");
 }
 /// <summary>
 /// Zeroes the values but leaves _setFlag0 as it was, so a field assigned before Clear still counts
 /// as present to Validate.
 /// </summary>
 public void Clear() { _SecondsAgo = 0; _Time = null; }
 internal class Singleton {
  private Singleton() {}
  public static TimeStamp Instance = new TimeStamp();
 }
}
/// <summary>
/// A pair of years, both required and both flagged in _setFlag0 when assigned.
/// </summary>
public class YearRange : IBinaryMessage {
 /// <summary>
 /// Copies EndYear straight across, while the two To methods rebuild a length from EndYear -
 /// StartYear.
 /// </summary>
 public YearRange(Zalsabex.YearRange yr) { StartYear = yr.StartYear; EndYear = yr.EndYear; }
 /// <summary>
 /// Length is EndYear - StartYear; e.g. 1990 to 1999 passes (1990, 9). The constructor from
 /// Zalsabex.YearRange reads EndYear back directly, so the two must agree on what EndYear means.
 /// </summary>
 public Zalsabex.YearRange ToYearRange() { return new Zalsabex.YearRange(StartYear, EndYear-StartYear); }
 /// <summary>
 /// Uses the same (StartYear, EndYear - StartYear) form as ToYearRange.
 /// </summary>
 public Zalsabex.YearRangeValue ToYearRangeValue() { return new Zalsabex.YearRangeValue(StartYear, EndYear-StartYear); }
 public YearRange() {}
 public virtual int TypeId { get { return 32; } }
 public virtual int SchemaId { get { return 1; } }
 public static YearRange Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 /// <summary>
 /// Bit 1 marks StartYear and bit 2 marks EndYear as assigned.
 /// </summary>
 uint _setFlag0;
 private int _StartYear;
 public int StartYear { get { return _StartYear; } set { _StartYear = value; _setFlag0|=1; } }
 private int _EndYear;
 public int EndYear { get { return _EndYear; } set { _EndYear = value; _setFlag0|=2; } }
 public virtual void Serialize(Stream s) {
  BinaryMessageUtils.WriteInteger(StartYear, s);
  BinaryMessageUtils.WriteInteger(EndYear, s);
 }
 public virtual void Deserialize(byte[] r, ref int pos) {
  StartYear = BinaryMessageUtils.ReadInteger(r, ref pos);
  EndYear = BinaryMessageUtils.ReadInteger(r, ref pos);
 }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  switch (prefix) {
   case 'S': if (name == "StartYear") { int new_value = (int)value; StartYear = new_value; return; } goto default;
   case 'E': if (name == "EndYear") { int new_value = (int)value; EndYear = new_value; return; } goto default;
   default: if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }; _dynamicmessage.SetField(name, value); break;
  }
 }
 public object Clone() {
  YearRange retv = new YearRange();
  retv.StartYear = StartYear;
  retv.EndYear = EndYear;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("StartYear", _StartYear);
  writer.WriteField("EndYear", _EndYear);
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 /// <summary>
 /// YearRange has no object-typed fields, so every name goes to the dynamic message.
 /// </summary>
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {
  if ((_setFlag0 & 1) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/StartYear is missing", prefix)); }
  if ((_setFlag0 & 2) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/EndYear is missing", prefix)); }
 }
 public void Clear() { _StartYear = 0; _EndYear = 0; }
 internal class Singleton {
  private Singleton() {}
  public static YearRange Instance = new YearRange();
 }
}
/// <summary>
/// A date and time kept as six plain ints with no range checks. Each setter marks its own bit in
/// _setFlag0, and Validate requires all six bits.
/// </summary>
public class DateTime : IBinaryMessage , IPrettyPrintMessage {
 /// <summary>
 /// An absent Hour, Minute or Second is stored as 99, while the date parts are cast directly.
 /// </summary>
 public DateTime(Zalsabex.NullDateTime ndt) {
  Hour = ndt.Hour == null ? 99 : (int)ndt.Hour;
  Minute = ndt.Minute == null ? 99 : (int)ndt.Minute;
  Second = ndt.Second == null ? 99 : (int)ndt.Second;
  Day = (int)ndt.Day;
  Month = (int)ndt.Month;
  Year = (int)ndt.Year;
 }
 /// <summary>
 /// Date-only sources get Hour, Minute and Second of 0.
 /// </summary>
 public DateTime(Zalsabex.NullDateValue nd) {
  Hour = 0; Minute = 0; Second = 0;
  Day = (int)nd.Day;
  Month = (int)nd.Month;
  Year = (int)nd.Year;
 }
 public DateTime(Zalsabex.NullDate nd) {
  Hour = 0; Minute = 0; Second = 0;
  Day = (int)nd.Day;
  Month = (int)nd.Month;
  Year = (int)nd.Year;
 }
 /// <summary>
 /// Zero Year, Month or Day is replaced with 1 so System.DateTime accepts it; for example, 2020/0/0
 /// becomes 2020-01-01. Time parts pass unchanged, so a 99 from the NullDateTime constructor makes
 /// the System.DateTime constructor throw ArgumentOutOfRangeException.
 /// </summary>
 public System.DateTime ToLocalDateTime() { return new System.DateTime(Year==0?1:Year, Month==0?1:Month, Day==0?1:Day, Hour, Minute, Second, 0, DateTimeKind.Local); }
 /// <summary>
 /// Uses the same components with Kind Utc; the values are only labelled, not converted.
 /// </summary>
 public System.DateTime ToUtcDateTime() { return new System.DateTime(Year==0?1:Year, Month==0?1:Month, Day==0?1:Day, Hour, Minute, Second, 0, DateTimeKind.Utc); }
 public System.DateTime ToUnspecifiedDateTime() { return new System.DateTime(Year==0?1:Year, Month==0?1:Month, Day==0?1:Day, Hour, Minute, Second, 0); }
 /// <summary>
 /// Copies all six components as they are, including any 99 or zero values.
 /// </summary>
 public Zalsabex.NullDateTime ToNullDateTime() {
  return new NullDateTime { Hour=Hour, Minute=Minute, Second=Second, Year=Year, Month=Month, Day=Day };
 }
 public string ToPrettyString() {
  return ToNullDateTime().ToString();
 }
 public NullDateValue ToNullDateValue() { return new NullDateValue(Year, Month, Day); }
 public NullDate ToNullDate() { return new NullDate { Year=Year, Month=Month, Day=Day }; }
 /// <summary>
 /// Copies the components without any time zone conversion, whatever dt.Kind is, and drops
 /// milliseconds. Assigning through the properties sets all six flags.
 /// </summary>
 public static DateTime FromLocalDateTime(System.DateTime dt) { return new DateTime { Day=dt.Day, Hour=dt.Hour, Minute=dt.Minute, Month=dt.Month, Year=dt.Year, Second=dt.Second }; }
 /// <summary>
 /// A null input yields a null DateTime instead of throwing.
 /// </summary>
 public static DateTime FromLocalDateTime(System.DateTime? dt) { if (dt == null) return null; return FromLocalDateTime((System.DateTime)dt); }
 /// <summary>
 /// ToUniversalTime treats an Unspecified Kind as local and leaves a Utc value unchanged before the
 /// components are copied.
 /// </summary>
 public static DateTime FromUtcDateTime(System.DateTime dt) { dt = dt.ToUniversalTime(); return new DateTime { Day=dt.Day, Hour=dt.Hour, Minute=dt.Minute, Month=dt.Month, Year=dt.Year, Second=dt.Second }; }
 public static DateTime FromUtcDateTime(System.DateTime? dt) { if (dt == null) return null; return FromUtcDateTime((System.DateTime)dt); }
 /// <summary>
 /// For example, "2020-01-01T12:00:00+02:00" parses to a local time, which is then converted to
 /// UTC, giving Hour 10.
 /// </summary>
 public static DateTime ParseUtc(string s) { return FromUtcDateTime(System.DateTime.Parse(s)); }
 public static DateTime ParseLocal(string s) { return FromLocalDateTime(System.DateTime.Parse(s)); }
 public DateTime() {}
 public virtual int TypeId { get { return 2; } }
 public virtual int SchemaId { get { return 1; } }
 public static DateTime Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 /// <summary>
 /// Bits 1, 2, 4, 8, 16 and 32 mark Year, Month, Day, Hour, Minute and Second as assigned, in that
 /// order.
 /// </summary>
 uint _setFlag0;
 private int _Year;
 public int Year { get { return _Year; } set { _Year = value; _setFlag0|=1; } }
 private int _Month;
 public int Month { get { return _Month; } set { _Month = value; _setFlag0|=2; } }
 private int _Day;
 public int Day { get { return _Day; } set { _Day = value; _setFlag0|=4; } }
 private int _Hour;
 public int Hour { get { return _Hour; } set { _Hour = value; _setFlag0|=8; } }
 private int _Minute;
 public int Minute { get { return _Minute; } set { _Minute = value; _setFlag0|=16; } }
 private int _Second;
 public int Second { get { return _Second; } set { _Second = value; _setFlag0|=32; } }
 /// <summary>
 /// Writes the six ints in a fixed order, Year through Second, which Deserialize reads back in the
 /// same order.
 /// </summary>
 public virtual void Serialize(Stream s) {
  BinaryMessageUtils.WriteInteger(Year, s);
  BinaryMessageUtils.WriteInteger(Month, s);
  BinaryMessageUtils.WriteInteger(Day, s);
  BinaryMessageUtils.WriteInteger(Hour, s);
  BinaryMessageUtils.WriteInteger(Minute, s);
  BinaryMessageUtils.WriteInteger(Second, s);
 }
 public virtual void Deserialize(byte[] r, ref int pos) {
  Year = BinaryMessageUtils.ReadInteger(r, ref pos);
  Month = BinaryMessageUtils.ReadInteger(r, ref pos);
  Day = BinaryMessageUtils.ReadInteger(r, ref pos);
  Hour = BinaryMessageUtils.ReadInteger(r, ref pos);
  Minute = BinaryMessageUtils.ReadInteger(r, ref pos);
  Second = BinaryMessageUtils.ReadInteger(r, ref pos);
 }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  switch (prefix) {
   case 'Y': if (name == "Year") { int new_value = (int)value; Year = new_value; return; } goto default;
   // Month and Minute share the letter M, so both names are compared before falling through to the
   // dynamic message.
   case 'M':
    if (name == "Month") { int new_value = (int)value; Month = new_value; return; }
    if (name == "Minute") { int new_value = (int)value; Minute = new_value; return; }
    goto default;
   case 'D': if (name == "Day") { int new_value = (int)value; Day = new_value; return; } goto default;
   case 'H': if (name == "Hour") { int new_value = (int)value; Hour = new_value; return; } goto default;
   case 'S': if (name == "Second") { int new_value = (int)value; Second = new_value; return; } goto default;
   default: if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }; _dynamicmessage.SetField(name, value); break;
  }
 }
 /// <summary>
 /// The copy is built through the property setters, so all six flags are set on it even if the
 /// source lacked some.
 /// </summary>
 public object Clone() {
  DateTime retv = new DateTime();
  retv.Year = Year;
  retv.Month = Month;
  retv.Day = Day;
  retv.Hour = Hour;
  retv.Minute = Minute;
  retv.Second = Second;
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 /// <summary>
 /// All six values are written whether or not their flags are set, so unset ones appear as 0.
 /// </summary>
 public void Serialize(IMessageWriter writer) {
  writer.WriteField("Year", _Year);
  writer.WriteField("Month", _Month);
  writer.WriteField("Day", _Day);
  writer.WriteField("Hour", _Hour);
  writer.WriteField("Minute", _Minute);
  writer.WriteField("Second", _Second);
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {
  if ((_setFlag0 & 1) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Year is missing", prefix)); }
  if ((_setFlag0 & 2) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Month is missing", prefix)); }
  if ((_setFlag0 & 4) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Day is missing", prefix)); }
  if ((_setFlag0 & 8) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Hour is missing", prefix)); }
  if ((_setFlag0 & 16) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Minute is missing", prefix)); }
  if ((_setFlag0 & 32) == 0) { throw new System.FormatException(String.Format("Non-nullable field {0}/Second is missing", prefix)); }
 }
 /// <summary>
 /// As in TimeStamp, the flags are left untouched, so previously assigned fields still pass
 /// Validate after Clear.
 /// </summary>
 public void Clear() { _Year = 0; _Month = 0; _Day = 0; _Hour = 0; _Minute = 0; _Second = 0; }
 internal class Singleton {
  private Singleton() {}
  public static DateTime Instance = new DateTime();
 }
}
/// <summary>
/// Like Pong, has no declared fields and an empty binary form, with TypeId 3. It does not implement
/// IMutedMessage.
/// </summary>
public class Null : IBinaryMessage {
 public Null() {}
 public virtual int TypeId { get { return 3; } }
 public virtual int SchemaId { get { return 1; } }
 public static Null Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; return false; } }
 public virtual void Serialize(Stream s) {}
 public virtual void Deserialize(byte[] r, ref int pos) {}
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  _dynamicmessage.SetField(name, value);
 }
 public object Clone() {
  Null retv = new Null();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
  return _dynamicmessage.MakeObjectField(name);
 }
 public void Validate(string prefix) {}
 public void Clear() {}
 internal class Singleton {
  private Singleton() {}
  public static Null Instance = new Null();
 }
}
/// <summary>
/// Wraps one required Category, which may be a message of any type.
/// </summary>
public class SubscribeRequest : IBinaryMessage {
 public SubscribeRequest() {}
 public virtual int TypeId { get { return 4; } }
 public virtual int SchemaId { get { return 1; } }
 public static SubscribeRequest Empty { get { return Singleton.Instance; } }
 public string MessageTypeName { get { return GetType().FullName; } }
 public bool HasUnknownFields { get { if (_dynamicmessage != null) { return true; }; if (UnknownFields.In(_Category)) { return true; }; return false; } }
 private IMessage _Category;
 public IMessage Category { get { return _Category; } set { _Category = value; } }
 public virtual void Serialize(Stream s) {
  // Uses the non-optional message encoding, unlike the optional Data of the response types.
  BinaryMessageUtils.WriteMessage(Category, s);
 }
 public virtual void Deserialize(byte[] r, ref int pos) {
  Category = BinaryMessageUtils.ReadMessage(r, ref pos);
 }
 public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }
 DynamicMessage _dynamicmessage;
 public void SetField(string name, object value) {
  char prefix = name[0];
  switch (prefix) {
   case 'C': if (name == "Category") { IMessage new_value = (IMessage)value; Category = new_value; return; } goto default;
   default: if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }; _dynamicmessage.SetField(name, value); break;
  }
 }
 public object Clone() {
  SubscribeRequest retv = new SubscribeRequest();
  retv.Category = (IMessage)((ICloneable)Category).Clone();
  if (_dynamicmessage != null) { retv._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
  return retv;
 }
 public void Serialize(IMessageWriter writer) {
  // Category is written without a null check.
  writer.WriteMessage("Category", _Category);
  if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
 }
 public IMessage MakeObjectField(string name) {
  switch (name) {
   // Category is typed only as IMessage, so no concrete object can be built for it and null is
   // returned.
   case "Category": return null;
   default:
    if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
    return _dynamicmessage.MakeObjectField(name);
  }
 }
 /// <summary>
 /// Only checks that Category is present. Unlike TimeStamp's Time, Category's own fields are not
 /// validated here.
 /// </summary>
 public void Validate(string prefix) {
  if (_Category == null) { throw new System.FormatException(String.Format("Non-nullable field {0}/Category is missing", prefix)); }
 }
 /// <summary>
 /// Clears Category only; dynamic fields stay.
 /// </summary>
 public void Clear() { _Category = null; }
 internal class Singleton {
  private Singleton() {}
  public static SubscribeRequest Instance = new SubscribeRequest();
 }
}
}
