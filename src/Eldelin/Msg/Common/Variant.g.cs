using System;
using System.IO;
using Messaging;

namespace Eldelin.Msg.Common
{
public class Variant : IBinaryMessage, IReportsUnknownFields
{ 
  DynamicMessage _dynamicmessage;
  
public Variant(int i) { IntegerValue = i; }
public Variant(long i) { Integer64Value = i; }
public Variant(double d) { RealValue = d; }
public Variant(string s) { StringValue = s; }
public Variant(byte[] bs) { ByteStreamValue = bs; }
public Variant(bool d) { BooleanValue = d; }
public Variant(IMessage m) { MessageValue = m; }
public Variant(Guid m) { GuidValue = m; }
public Variant(Sooid m) { SooidValue = m; }
public static implicit operator Variant(int v) { return new Variant(v); }
public static implicit operator Variant(long v) { return new Variant(v); }
public static implicit operator Variant(double v) { return new Variant(v); }
public static implicit operator Variant(string v) { return new Variant(v); }
public static implicit operator Variant(bool v) { return new Variant(v); }
public static implicit operator Variant(byte[] v) { return new Variant(v); }
public static implicit operator Variant(Guid v) { return new Variant(v); }
public static implicit operator Variant(Sooid v) { return new Variant(v); }

  public Variant() { }

  public string MessageTypeName { get { return GetType().FullName; } }
  public bool HasUnknownFields { get {
    if (_dynamicmessage != null) return true;
    if (UnknownFields.In(_MessageValue)) return true;
    return false;
    } }
  public virtual int TypeId { get { return 35; } }
  public virtual int SchemaId { get { return 1; } }
  public static Variant Empty { get { return Singleton.Instance; } }
  private string _StringValue;
  
  public string StringValue {
      get { return _StringValue; }
      set { _StringValue = value; }
  }
  
  
  private int? _IntegerValue;
  
  public int? IntegerValue {
      get { return _IntegerValue; }
      set { _IntegerValue = value; }
  }
  
  
  private double? _RealValue;
  
  public double? RealValue {
      get { return _RealValue; }
      set { _RealValue = value; }
  }
  
  
  private bool? _BooleanValue;
  
  public bool? BooleanValue {
      get { return _BooleanValue; }
      set { _BooleanValue = value; }
  }
  
  
  private byte[] _ByteStreamValue;
  
  public byte[] ByteStreamValue {
      get { return _ByteStreamValue; }
      set { _ByteStreamValue = value; }
  }
  
  
  private long? _Integer64Value;
  
  public long? Integer64Value {
      get { return _Integer64Value; }
      set { _Integer64Value = value; }
  }
  
  
  private Guid? _GuidValue;
  
  public Guid? GuidValue {
      get { return _GuidValue; }
      set { _GuidValue = value; }
  }
  
  
  private Sooid? _SooidValue;
  
  public Sooid? SooidValue {
      get { return _SooidValue; }
      set { _SooidValue = value; }
  }
  
  
  private IMessage _MessageValue;
  
  public IMessage MessageValue {
      get { return _MessageValue; }
      set { _MessageValue = value; }
  }
  
  
  
  
public virtual void Serialize(Stream s)
{
    BinaryMessageUtils.WriteOptionalString( StringValue, s);
    BinaryMessageUtils.WriteOptionalInteger( IntegerValue, s);
    BinaryMessageUtils.WriteOptionalDouble( RealValue, s);
    BinaryMessageUtils.WriteOptionalBoolean( BooleanValue, s);
    BinaryMessageUtils.WriteOptionalByteArray( ByteStreamValue, s);
    BinaryMessageUtils.WriteOptionalLong( Integer64Value, s);
    BinaryMessageUtils.WriteOptionalGuid( GuidValue, s);
    BinaryMessageUtils.WriteOptionalSooid( SooidValue, s);
    BinaryMessageUtils.WriteOptionalMessage( MessageValue, s);
}
public virtual void Deserialize(byte[] r, ref int pos)
{
    StringValue = BinaryMessageUtils.ReadOptionalString(r, ref pos);
    IntegerValue = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
    RealValue = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
    BooleanValue = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
    ByteStreamValue = BinaryMessageUtils.ReadOptionalByteArray(r, ref pos);
    Integer64Value = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
    GuidValue = BinaryMessageUtils.ReadOptionalGuid(r, ref pos);
    SooidValue = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
    MessageValue = BinaryMessageUtils.ReadOptionalMessage(r, ref pos);
}

public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name[0])
        {
            case 'S':
                if (name == "StringValue") { StringValue = (string)value; return; }
                if (name == "SooidValue") { SooidValue = (Sooid)value; return; }
                break;
            case 'I':
                if (name == "IntegerValue") { IntegerValue = (int)value; return; }
                if (name == "Integer64Value") { Integer64Value = (long)value; return; }
                break;
            case 'R':
                if (name == "RealValue") { RealValue = (double)value; return; }
                break;
            case 'B':
                if (name == "BooleanValue") { BooleanValue = (bool)value; return; }
                if (name == "ByteStreamValue") { ByteStreamValue = (byte[])value; return; }
                break;
            case 'G':
                if (name == "GuidValue") { GuidValue = (Guid)value; return; }
                break;
            case 'M':
                if (name == "MessageValue") { MessageValue = (IMessage)value; return; }
                break;
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        _dynamicmessage.SetField(name, value);
    }
    
public object Clone()
    {
        var m = new Variant();
        m.StringValue = StringValue;
        m.IntegerValue = IntegerValue;
        m.RealValue = RealValue;
        m.BooleanValue = BooleanValue;
        m.ByteStreamValue = ByteStreamValue;
        m.Integer64Value = Integer64Value;
        m.GuidValue = GuidValue;
        m.SooidValue = SooidValue;
        if (_MessageValue != null)
            m.MessageValue = (IMessage)((ICloneable)MessageValue).Clone();
        if (_dynamicmessage != null) m._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return m;
    }

public void Serialize(IMessageWriter writer)
{
    if (_StringValue != null)
        writer.WriteField("StringValue", _StringValue);
    if (_IntegerValue != null)
        writer.WriteField("IntegerValue", _IntegerValue.Value);
    if (_RealValue != null)
        writer.WriteField("RealValue", _RealValue.Value);
    if (_BooleanValue != null)
        writer.WriteField("BooleanValue", _BooleanValue.Value);
    if (_ByteStreamValue != null)
        writer.WriteField("ByteStreamValue", _ByteStreamValue);
    if (_Integer64Value != null)
        writer.WriteField("Integer64Value", _Integer64Value.Value);
    if (_GuidValue != null)
        writer.WriteField("GuidValue", _GuidValue.Value);
    if (_SooidValue != null)
        writer.WriteField("SooidValue", _SooidValue.Value);
    if (_MessageValue != null)
        writer.WriteMessage("MessageValue", _MessageValue);
    if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
}

public IMessage MakeObjectField(string name)
    {
        switch (name)
        {
            case "MessageValue": return null;
        }
        if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
        return _dynamicmessage.MakeObjectField(name);
    }

public void Validate(string prefix)
{
}

public void Clear()
{
    _StringValue = null;
    _IntegerValue = null;
    _RealValue = null;
    _BooleanValue = null;
    _ByteStreamValue = null;
    _Integer64Value = null;
    _GuidValue = null;
    _SooidValue = null;
    _MessageValue = null;
}

internal class Singleton
{
    private Singleton() { }
    public static Variant Instance = new Variant();
}

}
}
