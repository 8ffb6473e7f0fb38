namespace Eldelin.Media.FTMSIB
{
    /// <summary> <c>BlockReceivedCallBack</c> delegate. </summary>
    /// After receiving each block from the network, the following delegate is called.
    /// <param name="i"> Block index. </param>
    /// <param name="buf"> Buffer pointer and it size that contains the received data. </param>
    public delegate void BlockReceivedCallBack(uint i, byte[] buf);
}
