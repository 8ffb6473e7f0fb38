/*
 * Lists the device kinds autodetection can report, and an endpoint stream whose signal path
 * elements come with a change event.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Moo;
using Zalsabex.Broker.ZalsabexApi;
using System;
using Base;
using IMessage = global::Messaging.IMessage;

namespace Zalsabex.Broker.Transport
{
    public enum DeviceAutodetectType
    {
        AirPlay, Songcast, Valbedor, Squeezebox, Welratra, Telnorex, Galvelin, Linn, Cast, ZalsabexReady, Local, Headphones, Speakers, HQPlayer
    }

    internal interface IZonePlayerEndpointStream
    {
        List<SignalPathElement> SignalPathElements { get; }
        event Action SignalPathChanged;
    }
}
