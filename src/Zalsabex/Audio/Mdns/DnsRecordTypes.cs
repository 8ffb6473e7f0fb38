namespace Zalsabex.Audio.Mdns
{
    /// <summary>
    /// Resource record types as numbered on the wire (RFC 1035, RFC 2782).
    /// </summary>
    public enum DNSRecordType : short
    {
        A = 0x01,
        PTR = 0x0c,
        TXT = 0x10,
        SRV = 0x21,
    }

    /// <summary>
    /// The class of a data record: IN (1).
    /// </summary>
    public enum DNSClass : short
    {
        Data = 0x01,
    }
}
