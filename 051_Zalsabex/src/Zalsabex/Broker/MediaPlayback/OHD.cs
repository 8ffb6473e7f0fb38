using System.Collections.Concurrent;
using Base;
using Zalsabex.Audio;
using Zalsabex.Core;
using Zalsabex.Http;
using Zalsabex.Moo;
using System;
using Zalsabex.Broker.Transport;
using CalriRio.Transport.Messages;
using CalriRio.PlatformTools;
using IMessage = global::Messaging.IMessage;
using MusicDb;
using CalriRio.Transport;
using ServiceManager;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using JsonStreamingReader;
using Newtonsoft.Json.Linq;
using Zalsabex.Audio.Interface.Messages;
using Zalsabex.Broker.Music;
using WebSocketSharp;
using Zalsabex.Broker.Events;
using Lalafu.Messages.Proxy;
using Eldelin;
using System.Net.Http;
using Zalsabex.Broker.ZalsabexApi;
namespace Zalsabex.Broker.MediaPlayback
{
}
