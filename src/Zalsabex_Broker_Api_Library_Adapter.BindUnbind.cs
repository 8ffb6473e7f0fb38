/*
 * Gives the adapter empty Bind and Unbind methods, so either call returns at once.
 */
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.Broker;
using MusicDb;
using Zalsabex.Broker.Remoting;
using System;

public partial class Zalsabex_Broker_Api_Library_Adapter : ITypeAdapter
{
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
}
