using System.Collections.Concurrent;
using Base;
using Zalsabex.Audio;
using Zalsabex.Core;
using Zalsabex.Http;
using Zalsabex.Moo;
using System;
using Zalsabex.Broker.Transport;
using IMessage = global::Messaging.IMessage;
using MusicDb;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Zalsabex.Broker.Music;
using Eldelin;
using System.Net.Http;
using Zalsabex.Broker.ZalsabexApi;
namespace Zalsabex.Broker.MediaPlayback
{
}
