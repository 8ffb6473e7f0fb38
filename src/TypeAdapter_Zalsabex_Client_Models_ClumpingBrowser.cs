/*
 * Exposes only the commit operation of ClumpingBrowser to scripts. Reflection finds the instance
 * method_commit that takes an IList of TrackWrapForMerge and an Action taking a String and an
 * AlbumLite, and returns it as the single candidate.
 */
using System;
using System.Collections;
using System.Reflection;
using Zendazo.Runtime;
using Zalsabex.Client.Models;
public static class TypeAdapter_Zalsabex_Client_Models_ClumpingBrowser
{
    public static MethodBase[] method_commit()
    {
	Type typeof_this = typeof(Zalsabex.Client.Models.ClumpingBrowser);
	MethodBase[] methods = new MethodBase[1];
	methods[0] = typeof_this.GetMethod("method_commit", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Collections.Generic.IList<Zalsabex.Client.Models.TrackWrapForMerge>), typeof(System.Action<System.String , Zalsabex.Broker.Api.AlbumLite>) }, null);
	return methods;
    }
}
