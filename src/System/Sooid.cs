/*
 * Represents a compact tagged identifier made of a caller-chosen type byte, a payload kind
 * (String, Guid or Binary) and a payload. Payloads of up to 16 bytes live inline in the 16 bytes
 * at offset 16, which _g0, _l0 and _b0.._bf all overlap; longer payloads go to _objptr as a string
 * or a byte array. ToArray and CopyTo write the form [type, kind, payload...], the byte-array
 * constructor reads it back, and Encode and Decode wrap that form in lowercase hex. Equality,
 * hashing and ordering compare type, kind and length first, then the inline word or the heap
 * payload.
 */
using System.Runtime.InteropServices;

namespace System
{
[Serializable]
[StructLayout(LayoutKind.Explicit, Size = 32)]
public partial struct Sooid : IFormattable, IComparable, IComparable<Sooid>, IEquatable<Sooid>
{
    [FieldOffset(0)] private byte _type;
    [FieldOffset(1)] private _DataType _datatype;
    /// <summary>
    /// _isinitialized stays 0 in a default(Sooid), which IsInitialized, Equals, GetHashCode and
    /// ToArray use to tell an unset value apart.
    /// </summary>
    [FieldOffset(2)] private byte _isinitialized;
    [FieldOffset(4)] private int _length;
    /// <summary>
    /// Holds the payload only when _length exceeds 16: a string for String data, a byte array for
    /// Binary data.
    /// </summary>
    [FieldOffset(8)] private object _objptr;
    [FieldOffset(16)] private Guid _g0;
    [FieldOffset(16)] private long _l0;
    [FieldOffset(16)] private byte _b0;
    [FieldOffset(17)] private byte _b1;
    [FieldOffset(18)] private byte _b2;
    [FieldOffset(19)] private byte _b3;
    [FieldOffset(20)] private byte _b4;
    [FieldOffset(21)] private byte _b5;
    [FieldOffset(22)] private byte _b6;
    [FieldOffset(23)] private byte _b7;
    [FieldOffset(24)] private byte _b8;
    [FieldOffset(25)] private byte _b9;
    [FieldOffset(26)] private byte _ba;
    [FieldOffset(27)] private byte _bb;
    [FieldOffset(28)] private byte _bc;
    [FieldOffset(29)] private byte _bd;
    [FieldOffset(30)] private byte _be;
    [FieldOffset(31)] private byte _bf;

    private byte[] _bytesptr {
        get { return _objptr as byte[]; }
        set { _objptr = value; }
    }

    private string _stringptr {
        get { return _objptr as string; }
        set { _objptr = value; }
    }

    public Sooid(byte type, Guid g)
    {
        _type = type;
        _length = 16;
        _datatype = _DataType.Guid;
        _g0 = g;
        _isinitialized = 1;
    }

    /// <summary>
    /// Stores l big-endian in _b0.._b7 as an 8-byte Binary payload; for example 0x0102 gives _b6 =
    /// 1 and _b7 = 2, and LongData reverses this.
    /// </summary>
    public Sooid(byte type, long l)
    {
        _type = type;
        _length = 8;
        _datatype = _DataType.Binary;
        _b0 = (byte)((l>>(7*8))&255);
        _b1 = (byte)((l>>(6*8))&255);
        _b2 = (byte)((l>>(5*8))&255);
        _b3 = (byte)((l>>(4*8))&255);
        _b4 = (byte)((l>>(3*8))&255);
        _b5 = (byte)((l>>(2*8))&255);
        _b6 = (byte)((l>>(1*8))&255);
        _b7 = (byte)((l>>(0*8))&255);
        _isinitialized = 1;
    }

    /// <summary>
    /// Copies every field of s, so a heap payload is referenced by both values, then replaces only
    /// the type.
    /// </summary>
    public Sooid(byte type, Sooid s)
    {
        this = s;
        _type = type;
        _isinitialized = 1;
    }

    public Sooid(byte[] b)
        : this(b, 0, b.Length) {}

    public Sooid(byte type, byte[] b)
        : this(type, b, 0, b.Length) {}

    public Sooid(byte type, byte[] b, int off, int count)
        : this(type, _DataType.Binary, b, off, count) {}

    /// <summary>
    /// Parses what Encode writes; Parse and TryParse come here.
    /// </summary>
    public Sooid(string s)
        : this(_FromBase16(s)) {}

    public Sooid(byte type, string s)
        : this(type, _DataType.String, System.Text.Encoding.UTF8.GetBytes(s)) {}

    private Sooid(byte type, _DataType datatype, byte[] b)
        : this(type, datatype, b, 0, b.Length) {}

    private Sooid(byte type, _DataType datatype, byte[] b, int off, int count)
    {
        _type = type;
        _ValidateDataType(datatype);
        _datatype = datatype;
        // Payloads over 16 bytes go to the heap; a String payload is decoded back to a string
        // there, so _length still counts UTF-8 bytes.
        if(count > 16) {
            _length = count;
            if(datatype == _DataType.String)
                _stringptr = System.Text.Encoding.UTF8.GetString(b, off, count);
            else {
                _bytesptr = new byte[count];
                Buffer.BlockCopy(b, off, _bytesptr, 0, count);
            }
        }
        else {
            _length = (byte)count;
            // Copies count bytes into the inline area starting at _b0; the 16-byte span bound
            // requires count to be at most 16, which this branch ensures.
            new ReadOnlySpan<byte>(b, off, count).CopyTo(MemoryMarshal.CreateSpan(ref _b0, 16));
        }
        _isinitialized = 1;
    }

    /// <summary>
    /// Follows the same storage rules as the array overload, taking the payload from a span.
    /// </summary>
    private Sooid(byte type, _DataType datatype, ReadOnlySpan<byte> data)
    {
        _type = type;
        _ValidateDataType(datatype);
        _datatype = datatype;
        int len = data.Length;
        if(len > 16) {
            _length = len;
            if(datatype == _DataType.String)
                _stringptr = System.Text.Encoding.UTF8.GetString(data);
            else _bytesptr = data.ToArray();
        }
        else {
            _length = len;
            data.CopyTo(MemoryMarshal.CreateSpan(ref _b0, 16));
        }
        _isinitialized = 1;
    }

    /// <summary>
    /// Any exception from decoding, such as a FormatException from bad hex or an invalid kind byte,
    /// yields false and a default, uninitialized Sooid.
    /// </summary>
    public static bool TryParse(string s, out Sooid out_s)
    {
        try {
            out_s = new Sooid(s);
            return true;
        }
        catch { out_s = new Sooid(); }
        return false;
    }

    private void _ValidateDataType(_DataType datatype)
    {
        switch(datatype) {
            case _DataType.String:
            case _DataType.Guid:
            case _DataType.Binary:
                return;
            default:
                throw new InvalidOperationException($"invalid datatype: {datatype}");
        }
    }

    /// <summary>
    /// Reads the serialized form: byte off is the type, byte off+1 the kind, and the remaining
    /// count-2 bytes the payload; for example {5, 2, 0xAA} gives type 5, Binary, one payload byte.
    /// </summary>
    public Sooid(byte[] b, int off, int count)
        :this(b[off], (_DataType)b[off+1], b, off+2, count-2)
    {}

    static public bool TryDecode(string s, out Sooid sooid)
    {
        try {
            sooid = new Sooid(_FromBase16(s));
            return true;
        }
        catch {}
        sooid = new Sooid();
        return false;
    }

    static public Sooid Decode(string s)
        => new Sooid(_FromBase16(s));

    public byte[] ToByteArray()
        => ToArray();

    public byte[] ToArray()
    {
        if(!IsInitialized) throw new InvalidOperationException();
        _ValidateDataType(_datatype);
        // The output is ArrayLength bytes: two header bytes followed by _length payload bytes.
        var ret = new byte[_length + 2];
        ret[0] = _type;
        ret[1] = (byte)_datatype;
        _WritePayloadToArray(ret, 2);
        _ValidateDataType((_DataType)ret[1]);
        return ret;
    }

    /// <summary>
    /// Writes the same bytes as ToArray without its checks; arr needs ArrayLength bytes of room
    /// from off.
    /// </summary>
    public void CopyTo(byte[] arr, int off)
    {
        arr[off] = _type;
        arr[off+1] = (byte)_datatype;
        _WritePayloadToArray(arr, off+2);
    }

    public string StringData {
        get {
            if(!IsString)
                throw new InvalidOperationException("this sooid is "+_datatype+", not String");
            // Short strings are decoded from the inline UTF-8 bytes on each read; longer ones
            // return the stored string.
            return _length <= 16 ? System.Text.Encoding.UTF8.GetString(MemoryMarshal.CreateReadOnlySpan(ref _b0, _length)) : _stringptr;
        }
    }

    public byte[] BinaryData {
        get {
            if(!IsBinary)
                throw new InvalidOperationException();
            return _length <= 16 ? _GetPayloadAsArray() : _bytesptr;
        }
    }

    private byte[] _GetPayloadAsArray()
    {
        var ret = new byte[_length];
        _WritePayloadToArray(ret, 0);
        return ret;
    }

    /// <summary>
    /// Guid payloads are written through Guid.TryWriteBytes, other inline payloads copy _length
    /// bytes, and heap payloads are re-encoded or copied. The target needs _length bytes free at
    /// off.
    /// </summary>
    private void _WritePayloadToArray(byte[] ret, int off)
    {
        if (_datatype == _DataType.Guid) {
            _g0.TryWriteBytes(new Span<byte>(ret, off, 16));
            return;
        }
        if (_length <= 16) {
            MemoryMarshal.CreateReadOnlySpan(ref _b0, _length).CopyTo(new Span<byte>(ret, off, _length));
            return;
        }
        switch (_datatype) {
            case _DataType.String:
                System.Text.Encoding.UTF8.GetBytes(_stringptr, 0, _stringptr.Length, ret, off);
                break;
            case _DataType.Binary:
                Buffer.BlockCopy(_bytesptr, 0, ret, off, _length);
                break;
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Keeps only the low 32 bits of LongData.
    /// </summary>
    public int IntData => (int)LongData;

    public long LongData {
        get {
            if(!IsBinary || _length != 8)
                throw new InvalidOperationException();
            return ((long)_b0<<7*8) | ((long)_b1<<6*8) | ((long)_b2<<5*8) | ((long)_b3<<4*8) | ((long)_b4<<3*8) | ((long)_b5<<2*8) | ((long)_b6<<1*8) | _b7;
        }
    }

    public Guid GuidData {
        get {
            if(!IsGuid)
                throw new InvalidOperationException("can't get guid from "+ToString());
            return _g0;
        }
    }

    /// <summary>
    /// XORs each byte into a rotating byte position starting at bits 16–23: byte 0 shifts 16, byte
    /// 1 shifts 24, byte 2 shifts 0, byte 3 shifts 8, then the cycle repeats.
    /// </summary>
    static private int _GetHashCode(byte[] bytes)
    {
        int acc = 0;
        var b = 2;
        foreach(var by in bytes) {
            acc ^= by<<(8*b);
            b = (b+1)%4;
        }
        return acc;
    }

    public override int GetHashCode()
    {
        if(!IsInitialized) return 0;
        // Mixes the type into bits 14–21 and the kind into bits 11–12 before folding in the
        // payload hash.
        var tmp = (_type<<14) | ((byte)_datatype<<(11));
        // Short payloads hash the whole inline 8- or 16-byte word, matching what Equals compares.
        if(_length <= 8) return tmp ^ _l0.GetHashCode();
        if(_length <= 16) return tmp ^ _g0.GetHashCode();
        switch(_datatype) {
            case _DataType.String:
                return tmp ^ _stringptr.GetHashCode();
            case _DataType.Binary:
                return tmp ^ _GetHashCode(_bytesptr);
        }
        throw new InvalidOperationException("invalid "+_datatype+" sooid");
    }

    private string _DataToString()
    {
        switch(_datatype) {
            case _DataType.String:
                return StringData;
            case _DataType.Guid:
                return GuidData.ToString();
            case _DataType.Binary:
                // Binary payloads print as base64, so type 5 with the single byte 0xAA prints as
                // 5:2:qg==.
                return  _length <= 16
                        ? Convert.ToBase64String(MemoryMarshal.CreateReadOnlySpan(ref _b0, _length), Base64FormattingOptions.None)
                        : Convert.ToBase64String(_bytesptr);
            default:
                throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Size of the serialized form: the payload plus the type and kind bytes.
    /// </summary>
    public int ArrayLength => _length+2;

    public string ToString(string format, IFormatProvider formatProvider)
        => ToString();
    public override string ToString()
        => $"{_type}:{(byte)_datatype}:{_DataToString()}";

    public override bool Equals(object? obj)
        => obj is Sooid o && Equals(o);

    public Sooid WithType(byte type)
        => new Sooid(type, this);

    public int CompareTo(object? obj)
        => CompareTo((Sooid)obj!);

    public static readonly Sooid[] EmptySooids = Array.Empty<Sooid>();
    /// <summary>
    /// Type 0 with an empty String payload, the value IsEmpty recognizes.
    /// </summary>
    public static readonly Sooid Empty = new Sooid((byte)0, "");

    public string ToStringSafe()
        => IsInitialized ? ToString() : "<uninitialized>";

    public bool IsInitialized => _isinitialized != 0;

    public int Length => _length;

    public bool IsEmpty => IsInitialized && _type == 0 && _datatype == _DataType.String && _length == 0;

    public bool IsString => IsInitialized && _datatype == _DataType.String;

    public bool IsBinary => IsInitialized && _datatype == _DataType.Binary;

    public bool IsGuid => IsInitialized && _datatype == _DataType.Guid;

    public byte Type => _type;

    public byte[] RawByteArray => _GetPayloadAsArray();

    public static bool operator ==(Sooid a, Sooid b)
        => a.Equals(b);

    public static bool operator !=(Sooid a, Sooid b)
        => !(a == b);

    public static string Encode(Sooid s)
        => s.Encode();

    /// <summary>
    /// Lowercase hex of ToArray, which Decode and the string constructor read back.
    /// </summary>
    public string Encode()
        => _ToBase16(ToArray());

    public static Sooid Parse(string s)
        => new Sooid(s);

    /// <summary>
    /// Turns an even-length lowercase hex string into bytes, two digits per byte; for example
    /// "0502aa" gives {5, 2, 0xAA}. An odd length or any other character, uppercase included,
    /// throws FormatException.
    /// </summary>
    static private byte[] _FromBase16(string s)
    {
        if(s.Length % 2 != 0)
            throw new FormatException("Invalid Sooid '"+s+"'");
        var ret = new byte[s.Length / 2];
        for(var i = 0; i < s.Length; i += 2)
            ret[i/2] = (byte)((_HexNibble(s, s[i])<<4) | _HexNibble(s, s[i+1]));
        return ret;
    }

    static private int _HexNibble(string s, char c)
    {
        if(c >= '0' && c <= '9') return c - '0';
        if(c >= 'a' && c <= 'f') return c - 'a' + 10;
        throw new FormatException("Invalid Sooid '"+s+"'");
    }

    static private string _ToBase16(byte[] p)
        => Convert.ToHexStringLower(p);

    /// <summary>
    /// Orders by type, then kind, then length, then content; inline payloads compare as one 8- or
    /// 16-byte value rather than byte by byte.
    /// </summary>
    public int CompareTo(Sooid other)
    {
        if(_type != other._type) return _type < other._type ? -1 : 1;
        if(_datatype != other._datatype) return (byte)_datatype < (byte)other._datatype ? -1 : 1;
        if(_length != other._length) return _length < other._length ? -1 : 1;
        if(_length <= 8) return _l0.CompareTo(other._l0);
        if(_length <= 16) return _g0.CompareTo(other._g0);
        switch(_datatype) {
            case _DataType.String:
                return _stringptr.CompareTo(other._stringptr);
            case _DataType.Binary:
                return new ReadOnlySpan<byte>(_bytesptr).SequenceCompareTo(other._bytesptr);
        }
        throw new InvalidOperationException();
    }

    /// <summary>
    /// Two uninitialized values are equal; otherwise type, kind, length and then payload must all
    /// match.
    /// </summary>
    public bool Equals(Sooid other)
    {
        if(!IsInitialized && !other.IsInitialized) return true;
        if(IsInitialized != other.IsInitialized) return false;
        if(other._type != _type || other._datatype != _datatype || other._length != _length) return false;
        if(_length <= 8) return _l0 == other._l0;
        if(_length <= 16) return _g0 == other._g0;
        switch(_datatype) {
            case _DataType.String:
                return _stringptr == other._stringptr;
            case _DataType.Binary:
                return new ReadOnlySpan<byte>(_bytesptr).SequenceEqual(other._bytesptr);
        }
        throw new InvalidOperationException();
    }

    private enum _DataType : byte
    {
        String = 0,
        Guid = 1,
        Binary = 2,
    }
}
}
