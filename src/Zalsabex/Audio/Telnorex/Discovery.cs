/*
 * Listens for UDP broadcast datagrams on port 45454 and turns each announcement into a DeviceData
 * snapshot, including its list of sources. It keeps one Device per MAC address. A first sighting
 * creates the Device and raises DeviceFound, and later sightings call Update on it. A 5-second
 * timer, started on the first new device, removes devices whose IsExpired is set and raises
 * DeviceLost. _lock guards _devices, _isdisposed and _hastimer across the receive callback, the
 * timer and Dispose. Dispose closes the socket, which ends the receive chain, and disposes every
 * tracked Device.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Base;

namespace Zalsabex.Audio.Telnorex;

public class Discovery : IDisposable
{
	private readonly Socket _sock;

	private readonly object _lock = new object();

	private Dictionary<string, Device> _devices = new Dictionary<string, Device>();

	private bool _isdisposed;

	private bool _hastimer;

	public Discovery()
	{
		_sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
		_sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
		try
		{
			// Failure to set the TTL to 1 is only logged, and construction continues.
			_sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, 1);
		}
		catch (SocketException ex)
		{
			Log.WriteWarning("[telnorex/discovery] failed to set socket to reuseaddress, message: {0}", ex);
		}
		// The bind must come before the first BeginReceiveFrom below.
		_sock.Bind(new IPEndPoint(IPAddress.Any, 45454));
		// Starts the receive chain with one 4096-byte buffer that is reused for every datagram.
		_ReadLoop(_sock, new byte[4096]);
	}

	/// <summary>
	/// Only one timer is ever created, guarded by _hastimer, and none is created after Dispose. It
	/// fires every 5000 ms.
	/// </summary>
	private void _StartExpireTimerIfNeeded()
	{
		lock (_lock)
		{
			if (!_isdisposed && !_hastimer)
			{
				_hastimer = true;
				CallingThread.Current.AddPeriodicTimer(5000L, delegate
				{
					if (_isdisposed)
					{
						return true;
					}
					lock (_lock)
					{
						// ToList takes a snapshot, because removing entries from the dictionary
						// while enumerating it would throw.
						foreach (Device item in _devices.Values.Where((Device x) => x.IsExpired).ToList())
						{
							_devices.Remove(item.Data.MacAddress);
							// DeviceLost is raised while _lock is still held.
							OnDeviceLost(item);
						}
					}
					return false;
				}, null);
			}
		}
	}

	private CallingThreadEvent<Action<Discovery, Device>> DeviceLostEvent;

	public void OnDeviceLost(Device device)
	{
		DeviceLostEvent.Invoke(delegate(Action<Discovery, Device> h)
		{
			h(this, device);
		});
	}

	public event Action<Discovery, Device> DeviceLost
	{
		add
		{
			DeviceLostEvent.Add(value);
		}
		remove
		{
			DeviceLostEvent.Remove(value);
		}
	}

	private CallingThreadEvent<Action<Discovery, Device>> DeviceFoundEvent;

	public void OnDeviceFound(Device device)
	{
		DeviceFoundEvent.Invoke(delegate(Action<Discovery, Device> h)
		{
			h(this, device);
		});
	}

	public event Action<Discovery, Device> DeviceFound
	{
		add
		{
			DeviceFoundEvent.Add(value);
		}
		remove
		{
			DeviceFoundEvent.Remove(value);
		}
	}

	/// <summary>
	/// Keeps one receive pending at a time: the callback handles the datagram, then calls _ReadLoop
	/// again. IOException, SocketException and ObjectDisposedException, which closing the socket
	/// can produce, end the chain silently. Other exceptions are logged and also end it.
	/// </summary>
	private void _ReadLoop(Socket sock, byte[] readbuf)
	{
		if (_isdisposed)
		{
			return;
		}
		// Filled in by the receive with the sender's address, which is passed on as the device
		// endpoint.
		EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
		try
		{
			sock.BeginReceiveFrom(readbuf, 0, readbuf.Length, SocketFlags.None, ref remoteEP, delegate(IAsyncResult ar)
			{
				if (!_isdisposed)
				{
					try
					{
						int read = sock.EndReceiveFrom(ar, ref remoteEP);
						ev_read(readbuf, read, (IPEndPoint)remoteEP);
						_ReadLoop(sock, readbuf);
					}
					catch (Exception innerEx)
					{
						if (!(innerEx is IOException) && !(innerEx is SocketException) && !(innerEx is ObjectDisposedException))
						{
							Log.WriteException("TELNOREX.Device::_ReadLoop", innerEx);
						}
					}
				}
			}, null);
		}
		catch (Exception ex)
		{
			if (!(ex is IOException) && !(ex is SocketException) && !(ex is ObjectDisposedException))
			{
				Log.WriteException("TELNOREX.Device::_ReadLoop", ex);
			}
		}
	}

	/// <summary>
	/// The first two bytes are a big-endian packet type, and only one type value is parsed. Any
	/// exception from parsing, such as an index past the end of a short packet, is logged and
	/// swallowed here, so the receive chain keeps running.
	/// </summary>
	private void ev_read(byte[] readbuf, int read, IPEndPoint clientep)
	{
		try
		{
			if (read < 2)
			{
				return;
			}
			int packettype = (readbuf[0] << 8) | readbuf[1];
			if (packettype == 17505)
			{
				ev_announce(readbuf, read, clientep);
			}
			else
			{
				Eldelin.Debug.WriteWarning("[telnorex/discovery] unknown packet type on 255.255.255.255:45454: 0x{0:x2}", packettype);
			}
		}
		catch (Exception x)
		{
			Eldelin.Debug.WriteWarning("[telnorex/discovery] invalid packet on 255.255.255.255:45454: {0}", x);
		}
	}

	private void ev_announce(byte[] readbuf, int read, IPEndPoint clientep)
	{
		// Work on a copy holding only the bytes of this datagram.
		Array.Resize(ref readbuf, read);
		// Discarded reads make a too-short packet throw before any parsing.
		_ = readbuf[2];
		_ = readbuf[3];
		int firmware = (readbuf[4] << 8) | readbuf[5];
		int flags = readbuf[6];
		// A big-endian 32-bit value stored in an int, so a high first byte makes it negative.
		int streamID = (readbuf[7] << 24) | (readbuf[8] << 16) | (readbuf[9] << 8) | readbuf[10];
		int signalStrength = readbuf[11];
		string macAddress = $"{readbuf[12]:x2}:{readbuf[13]:x2}:{readbuf[14]:x2}:{readbuf[15]:x2}:{readbuf[16]:x2}:{readbuf[17]:x2}";
		// Byte 18 gives the UTF-8 name length, and the name starts at byte 19.
		string name = Encoding.UTF8.GetString(readbuf, 19, readbuf[18]);
		int sourceCount;
		// Firmware 516 or lower gives 13 sources, and 517–527 gives 15. Later firmware gives 30
		// when flag bit 8 is set, otherwise 15.
		if (firmware <= 516)
		{
			sourceCount = 13;
		}
		else if (firmware <= 527)
		{
			sourceCount = 15;
		}
		else
		{
			sourceCount = (((flags & 8) != 0) ? 30 : 15);
		}
		int sourceOffset = 52;
		// Each source entry is 17 bytes: a type byte plus a 16-byte name. With 15 sources,
		// statusOffset = 52 + 255 = 307 and checkOffset = 339, so the packet needs at least 343
		// bytes.
		int statusOffset = sourceOffset + 17 * sourceCount;
		int checkOffset = statusOffset + 32;
		_ = readbuf[checkOffset];
		_ = readbuf[checkOffset + 1];
		_ = readbuf[checkOffset + 2];
		_ = readbuf[checkOffset + 3];
		int status0 = (readbuf[statusOffset] << 24) | (readbuf[statusOffset + 1] << 16) | (readbuf[statusOffset + 2] << 8) | readbuf[statusOffset + 3];
		uint status1 = ((uint)readbuf[statusOffset + 4] << 24) | ((uint)readbuf[statusOffset + 5] << 16) | ((uint)readbuf[statusOffset + 6] << 8) | readbuf[statusOffset + 7];
		uint status2 = ((uint)readbuf[statusOffset + 8] << 24) | ((uint)readbuf[statusOffset + 9] << 16) | ((uint)readbuf[statusOffset + 10] << 8) | readbuf[statusOffset + 11];
		// status0 bits: 31 power, 30 wifi control, 27 lock, 26–25 dB sign colour, 24–23 source
		// colour, 21–18 current source, 17 mute, 16 phase, 15–0 volume.
		bool poweron = ((status0 >>> 31) & 1) != 0;
		bool wifiControl = ((status0 >>> 30) & 1) != 0;
		bool filteredLockStatus = ((status0 >>> 27) & 1) != 0;
		Color dbSignColor = (Color)((status0 >>> 25) & 3);
		Color sourceColor = (Color)((status0 >>> 23) & 3);
		int currentSource = (status0 >>> 18) & 0xF;
		bool mute = ((status0 >>> 17) & 1) != 0;
		bool invertPhase = ((status0 >>> 16) & 1) != 0;
		int volume = status0 & 0xFFFF;
		// status1 holds one byte each for treble, bass, balance and DSP mode. status2 holds the
		// stream type in bits 6–5 and the frequency in bits 4–0.
		int treble = (int)((status1 >>> 24) & 0xFF);
		int bass = (int)((status1 >>> 16) & 0xFF);
		int balance = (int)((status1 >>> 8) & 0xFF);
		int dspAltMode = (int)(status1 & 0xFF);
		int incomingType = (int)((status2 >>> 5) & 0x3);
		int incomingFrequency = (int)(status2 & 0x1F);
		// Volume is raw/2 − 97.5, so 195 gives 0.0. Treble and bass are signed bytes halved, so
		// 250 gives −(256−250)/2 = −3.0. Flag bit 4 selects ethernet, and wifi is its opposite.
		DeviceData deviceData = new DeviceData
		{
			EndPoint = clientep,
			FirmwareVersion = firmware,
			StreamId = streamID,
			MacAddress = macAddress,
			Name = name,
			IsRemoteControlEnabled = ((flags & 1) != 0),
			IsStreamingEnabled = ((flags & 2) != 0),
			IsEthernet = ((flags & 4) != 0),
			IsWifi = ((flags & 4) == 0),
			SignalStrengthBars = ((flags >> 4) & 0xF),
			SignalStrengthDbM = -signalStrength,
			PowerOn = poweron,
			WifiControl = wifiControl,
			FilteredLockStatus = filteredLockStatus,
			DbSignColor = dbSignColor,
			SourceColor = sourceColor,
			CurrentSource = currentSource,
			Mute = mute,
			InvertPhase = invertPhase,
			Volume = ((double)volume / 2.0 - 97.5),
			Treble = ((treble < 128) ? ((double)treble / 2.0) : ((double)(-(256 - treble)) / 2.0)),
			Bass = ((bass < 128) ? ((double)bass / 2.0) : ((double)(-(256 - bass)) / 2.0)),
			Balance = ((double)balance / 100.0),
			DspAltMode = dspAltMode,
			IncomingStreamType = incomingType,
			IncomingStreamFrequency = incomingFrequency
		};
		if (_trace)
		{
			Log.WriteDebug($"[telnorex] GOT FROM {clientep}\n{deviceData}");
		}
		for (int i = 0; i < sourceCount; i++)
		{
			int nameLength = 16;
			for (int j = 0; j < 16; j++)
			{
				if (readbuf[sourceOffset + 1 + j] == 0)
				{
					nameLength = j;
					break;
				}
			}
			// The cast isn't range-checked, so a byte outside 48–55 yields an unnamed SourceType
			// value.
			SourceType type = (SourceType)(readbuf[sourceOffset] - 48);
			string sourceName = Encoding.UTF8.GetString(readbuf, sourceOffset + 1, nameLength);
			deviceData.Sources.Add(new Source
			{
				Type = type,
				Name = sourceName
			});
			sourceOffset += 17;
		}
		// A repeat announcement only updates the existing Device, with no event. Insert, timer
		// start and DeviceFound all happen under the lock, so the expiry timer cannot interleave.
		lock (_lock)
		{
			if (_devices.TryGetValue(macAddress, out var existing))
			{
				existing.Update(deviceData);
				return;
			}
			Device device = new Device(this, deviceData);
			_devices[deviceData.MacAddress] = device;
			_StartExpireTimerIfNeeded();
			OnDeviceFound(device);
		}
	}

	/// <summary>
	/// Idempotent under _lock. Devices are disposed and cleared without raising DeviceLost, and the
	/// timer callback sees _isdisposed.
	/// </summary>
	public void Dispose()
	{
		lock (_lock)
		{
			if (!_isdisposed)
			{
				_isdisposed = true;
				_sock.Dispose();
				foreach (Device value in _devices.Values)
				{
					value.Dispose();
				}
				_devices.Clear();
			}
		}
	}

	/// <summary>
	/// Read once at type initialisation, and true whenever CommandLine.Get returns non-null.
	/// </summary>
	private static bool _trace = CommandLine.Get("telnorextrace") != null;
}
