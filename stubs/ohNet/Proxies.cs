// Stand-in for the ohNet UPnP library (OpenHome.Net, not served by any registry here): the
// generated service proxies of the OpenHome and Linn services, with the actions and evented
// properties that the Songcast Direct transport calls, over the CpProxy base.
using System;
using OpenHome.Net.ControlPoint;

namespace OpenHome.Net.ControlPoint.Proxies
{
    public class CpProxyAvOpenhomeOrgProduct2 : CpProxy
    {
        public CpProxyAvOpenhomeOrgProduct2(ICpDevice device) : base("av.openhome.org", "Product", 2, device) { }

        public void BeginSetStandby(bool value, CallbackAsyncComplete callback) { BeginInvoke("SetStandby", callback, "Value", Arg(value)); }
        public void EndSetStandby(IntPtr asyncHandle) { EndInvoke(asyncHandle); }
        public void BeginSetSourceIndex(uint value, CallbackAsyncComplete callback) { BeginInvoke("SetSourceIndex", callback, "Value", Arg(value)); }
        public void EndSetSourceIndex(IntPtr asyncHandle) { EndInvoke(asyncHandle); }

        public void SetPropertyStandbyChanged(Action handler) { SetPropertyChanged("Standby", handler); }
        public void SetPropertySourceIndexChanged(Action handler) { SetPropertyChanged("SourceIndex", handler); }
        public void SetPropertySourceXmlChanged(Action handler) { SetPropertyChanged("SourceXml", handler); }

        public string PropertyManufacturerName() { return PropertyString("ManufacturerName"); }
        public string PropertyManufacturerInfo() { return PropertyString("ManufacturerInfo"); }
        public string PropertyManufacturerUrl() { return PropertyString("ManufacturerUrl"); }
        public string PropertyManufacturerImageUri() { return PropertyString("ManufacturerImageUri"); }
        public string PropertyModelName() { return PropertyString("ModelName"); }
        public string PropertyModelInfo() { return PropertyString("ModelInfo"); }
        public string PropertyModelUrl() { return PropertyString("ModelUrl"); }
        public string PropertyModelImageUri() { return PropertyString("ModelImageUri"); }
        public string PropertyProductRoom() { return PropertyString("ProductRoom"); }
        public string PropertyProductName() { return PropertyString("ProductName"); }
        public string PropertyProductInfo() { return PropertyString("ProductInfo"); }
        public string PropertyProductUrl() { return PropertyString("ProductUrl"); }
        public string PropertyProductImageUri() { return PropertyString("ProductImageUri"); }
        public bool PropertyStandby() { return PropertyBool("Standby"); }
        public uint PropertySourceIndex() { return PropertyUint("SourceIndex"); }
        public string PropertySourceXml() { return PropertyString("SourceXml"); }
        public string PropertyAttributes() { return PropertyString("Attributes"); }
    }

    public class CpProxyAvOpenhomeOrgVolume1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgVolume1(ICpDevice device) : base("av.openhome.org", "Volume", 1, device) { }

        public void BeginSetVolume(uint value, CallbackAsyncComplete callback) { BeginInvoke("SetVolume", callback, "Value", Arg(value)); }
        public void EndSetVolume(IntPtr asyncHandle) { EndInvoke(asyncHandle); }
        public void BeginSetMute(bool value, CallbackAsyncComplete callback) { BeginInvoke("SetMute", callback, "Value", Arg(value)); }
        public void EndSetMute(IntPtr asyncHandle) { EndInvoke(asyncHandle); }

        public uint PropertyVolume() { return PropertyUint("Volume"); }
        public bool PropertyMute() { return PropertyBool("Mute"); }
        public uint PropertyVolumeLimit() { return PropertyUint("VolumeLimit"); }
        public uint PropertyVolumeMax() { return PropertyUint("VolumeMax"); }
    }

    public class CpProxyAvOpenhomeOrgTransport1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgTransport1(ICpDevice device) : base("av.openhome.org", "Transport", 1, device) { }

        public void SyncPlayAs(string mode, string command) { Invoke("PlayAs", "Mode", mode, "Command", command); }
        public void SyncPlay() { Invoke("Play"); }
        public void SyncPause() { Invoke("Pause"); }
        public void SyncStop() { Invoke("Stop"); }
        public void SyncModes(out string modes) { modes = Invoke("Modes")[0]; }

        public string PropertyTransportState() { return PropertyString("TransportState"); }
    }

    public class CpProxyAvOpenhomeOrgPlaylist1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgPlaylist1(ICpDevice device) : base("av.openhome.org", "Playlist", 1, device) { }

        public void SyncProtocolInfo(out string value) { value = Invoke("ProtocolInfo")[0]; }
    }

    public class CpProxyAvOpenhomeOrgSender1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgSender1(ICpDevice device) : base("av.openhome.org", "Sender", 1, device) { }

        public void SyncMetadata(out string value) { value = Invoke("Metadata")[0]; }
    }

    public class CpProxyAvOpenhomeOrgReceiver1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgReceiver1(ICpDevice device) : base("av.openhome.org", "Receiver", 1, device) { }

        public void SyncPlay() { Invoke("Play"); }
        public void SyncStop() { Invoke("Stop"); }
        public void SyncSetSender(string uri, string metadata) { Invoke("SetSender", "Uri", uri, "Metadata", metadata); }
    }

    public class CpProxyAvOpenhomeOrgTime1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgTime1(ICpDevice device) : base("av.openhome.org", "Time", 1, device) { }

        public uint PropertySeconds() { return PropertyUint("Seconds"); }
    }

    public class CpProxyAvOpenhomeOrgInfo1 : CpProxy
    {
        public CpProxyAvOpenhomeOrgInfo1(ICpDevice device) : base("av.openhome.org", "Info", 1, device) { }

        public void SyncTrack(out string uri, out string metadata)
        {
            var outs = Invoke("Track");
            uri = outs[0];
            metadata = outs[1];
        }
    }

    public class CpProxyLinnCoUkVolkano1 : CpProxy
    {
        public CpProxyLinnCoUkVolkano1(ICpDevice device) : base("linn.co.uk", "Volkano", 1, device) { }

        public void SyncProductId(out string productNumber) { productNumber = Invoke("ProductId")[0]; }
        public void SyncSoftwareVersion(out string softwareVersion) { softwareVersion = Invoke("SoftwareVersion")[0]; }
    }
}
