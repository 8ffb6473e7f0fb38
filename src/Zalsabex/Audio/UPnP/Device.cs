using System;
using System.Collections.Generic;
using System.Xml;

namespace Zalsabex.Audio.UPnP
{
	/// <summary>
	/// One device element of a device description: its identity, its services and the devices
	/// nested in its deviceList.
	/// </summary>
	public class Device
	{
		private string _devicetype;
		private string _friendlyname;
		private string _manufacturer;
		private string _modelname;
		private string _modelnumber;
		private string _description;
		private string _udn;
		private readonly string _usn;
		private readonly List<Service> _services = new List<Service>();
		private readonly List<Device> _devices = new List<Device>();

		/// <summary>
		/// Reads one device element, starting at the reader's position on its opening tag and
		/// stopping at its closing tag.
		/// </summary>
		internal Device(string baseurl, XmlTextReader r, string usn)
		{
			_usn = usn;
			var in_servicelist = false;
			var in_devicelist = false;

			if (r.Read())
			{
				while (true)
				{
					if (r.NodeType == XmlNodeType.Element)
					{
						if (in_servicelist && r.Name == "service") {
							_services.Add(new Service(baseurl, r));
						}
						else if (in_devicelist && r.Name == "device") {
							_devices.Add(new Device(baseurl, r, usn));
						}
						else if (r.Name == "serviceList") {
							in_servicelist = !r.IsEmptyElement;
						}
						else if (r.Name == "deviceList") {
							in_devicelist = !r.IsEmptyElement;
						}
						else if (r.Name == "deviceType") {
							// ReadElementString has already moved the reader past the element,
							// so the Read at the bottom of the loop is skipped.
							_devicetype = r.ReadElementString();
							continue;
						}
						else if (r.Name == "friendlyName") {
							_friendlyname = r.ReadElementString();
							continue;
						}
						else if (r.Name == "manufacturer") {
							_manufacturer = r.ReadElementString();
							continue;
						}
						else if (r.Name == "modelName") {
							_modelname = r.ReadElementString();
							continue;
						}
						else if (r.Name == "modelNumber") {
							_modelnumber = r.ReadElementString();
							continue;
						}
						else if (r.Name == "modelDescription") {
							_description = r.ReadElementString();
							continue;
						}
						else if (r.Name == "UDN") {
							_udn = r.ReadElementString();
							continue;
						}
					}
					else if (r.NodeType == XmlNodeType.EndElement)
					{
						if (r.Name == "serviceList") in_servicelist = false;
						else if (r.Name == "deviceList") in_devicelist = false;
						else if (r.Name == "device") return;
					}
					if (!r.Read()) break;
				}
			}
			// Reached only when the input ends before the device element closes.
			throw new InvalidDeviceInfoException("missing closing </device> tag");
		}

		public string DeviceType => _devicetype;
		public string FriendlyName => _friendlyname;
		public string Manufacturer => _manufacturer;
		public string ModelName => _modelname;
		public string ModelNumber => _modelnumber;
		public string Description => _description;
		public string UDN => _udn;
		public string USN => _usn;

		/// <summary>Every device nested under this one, at any depth; not this one.</summary>
		public IEnumerable<Device> AllDevices
		{
			get {
				foreach (var dev in _devices) {
					yield return dev;
					foreach (var sub in dev.AllDevices)
						yield return sub;
				}
			}
		}

		/// <summary>
		/// This device's service whose type ends with <paramref name="servicetype"/> (the type
		/// without its ":N" version), matched without regard to case; null when it has none.
		/// </summary>
		public Service FindService(string servicetype)
		{
			foreach (var s in _services) {
				if (s.ServiceType != null && s.ServiceType.EndsWith(servicetype, StringComparison.OrdinalIgnoreCase))
					return s;
			}
			return null;
		}

		public override string ToString()
		{
			return $"{_friendlyname} ({_devicetype}, {_udn})";
		}
	}
}
