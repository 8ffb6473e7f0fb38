using MusicDb;
using Zalsabex;
using Base;
using Messaging;
using Zalsabex.Broker.Core.Mini;
using Zalsabex.Broker.Api;
using Sooid = System.Sooid;
using Zalsabex.Broker.Remoting;

public partial class Eldelin_Broker_Api_Library_Adapter : ITypeAdapter
{
}
