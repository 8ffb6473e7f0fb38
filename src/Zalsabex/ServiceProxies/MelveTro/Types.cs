/*
 * Defines the JSON shapes the MelveTro proxy sends and receives. Every class pairs a public
 * parameterless constructor, used to build instances in code, with a private constructor that
 * reads a parsed JSON object through the extension getters. A static FromJson calls that private
 * constructor, and ToJson writes the same properties back into a JDictionary under the same key
 * names. AnnounceRequest wraps one AnnounceZalsabexCore. DiscoverResponse holds a list of
 * DiscoverZalsabexCore, and KeypairResponse nests a TransmitKey and a ReceiveKey.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Base;
using Zalsabex.JSONExtensions;


// ----------------------------------------------------------------------------
// Service request/response types for MelveTro
// ----------------------------------------------------------------------------


namespace Zalsabex.ServiceProxies.MelveTro {
//CLASS AnnounceZalsabexCore: POSO for [REQ] service
public class AnnounceZalsabexCore
{
	public string coreId { get; set; }
	public string machineId { get; set; }
	public string name { get; set; }
	public string platform { get; set; }
	public string osVersion { get; set; }
	public string machineVersion { get; set; }
	public string displayVersion { get; set; }
	public string product { get; set; }
	public string deviceType { get; set; }
	public string deviceClass { get; set; }
	public bool isDev { get; set; }
	/// <summary>
	/// The collections start empty so that an instance built in code has lists to hand to ToJson's
	/// JList wrapping. The JSON constructor overwrites them with whatever the getters return.
	/// </summary>
	public IList<string> localEndpoints { get; set; } = new List<string>();
	public IList<string> publicEndpoints { get; set; } = new List<string>();
	public JDictionary credentials { get; set; } = new JDictionary();
	public JDictionary clientData { get; set; } = new JDictionary();
	public JList services { get; set; } = new JList();

	public AnnounceZalsabexCore() { }
	/// <summary>
	/// Private so that parsing goes through FromJson. Each key read here is the same key ToJson
	/// writes.
	/// </summary>
	AnnounceZalsabexCore(object json)
	{
coreId =                              json.GetString("coreId");
machineId =                           json.GetString("machineId");
name =                                json.GetString("name");
platform =                            json.GetString("platform");
osVersion =                           json.GetString("osVersion");
machineVersion =                      json.GetString("machineVersion");
displayVersion =                      json.GetString("displayVersion");
product =                             json.GetString("product");
deviceType =                          json.GetString("deviceType");
deviceClass =                         json.GetString("deviceClass");
isDev =                               json.GetBool("isDev");
localEndpoints =                      json.GetStringList("localEndpoints");
publicEndpoints =                     json.GetStringList("publicEndpoints");
// When the value is missing or is not a JDictionary, the as-cast yields null and the property
// falls back to an empty dictionary. The list properties get no such fallback.
credentials =                         json.GetObject("credentials") as JDictionary ?? new JDictionary();
clientData =                          json.GetObject("clientData") as JDictionary ?? new JDictionary();
services =                            json.GetList("services");
	}

	public static AnnounceZalsabexCore FromJson(object json) {
		return new AnnounceZalsabexCore(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
json.Add("coreId",                          coreId);
json.Add("machineId",                       machineId);
json.Add("name",                            name);
json.Add("platform",                        platform);
json.Add("osVersion",                       osVersion);
json.Add("machineVersion",                  machineVersion);
json.Add("displayVersion",                  displayVersion);
json.Add("product",                         product);
json.Add("deviceType",                      deviceType);
json.Add("deviceClass",                     deviceClass);
json.Add("isDev",                           isDev);
// The IList properties are wrapped in JList so that the output holds the JSON list type rather
// than the raw IList.
json.Add("localEndpoints",                  new JList(localEndpoints));
json.Add("publicEndpoints",                 new JList(publicEndpoints));
json.Add("credentials",                     credentials);
json.Add("clientData",                      clientData);
json.Add("services",                        new JList(services));
return json;
	}
}

//CLASS DiscoverZalsabexCore: POSO for [RESP] service
public class DiscoverZalsabexCore
{
	public string coreId { get; set; }
	public string machineId { get; set; }
	public string name { get; set; }
	public string platform { get; set; }
	public string osVersion { get; set; }
	public string machineVersion { get; set; }
	public string displayVersion { get; set; }
	public string product { get; set; }
	public string deviceType { get; set; }
	public string deviceClass { get; set; }
	public bool isDev { get; set; }
	/// <summary>
	/// Unlike the announce shape, discovery reports one combined endpoints list, types services as
	/// dictionaries, and has no credentials or clientData.
	/// </summary>
	public IList<string> endpoints { get; set; } = new List<string>();
	public IList<JDictionary> services { get; set; } = new List<JDictionary>();

	public DiscoverZalsabexCore() { }
	DiscoverZalsabexCore(object json)
	{
coreId =                              json.GetString("coreId");
machineId =                           json.GetString("machineId");
name =                                json.GetString("name");
platform =                            json.GetString("platform");
osVersion =                           json.GetString("osVersion");
machineVersion =                      json.GetString("machineVersion");
displayVersion =                      json.GetString("displayVersion");
product =                             json.GetString("product");
deviceType =                          json.GetString("deviceType");
deviceClass =                         json.GetString("deviceClass");
isDev =                               json.GetBool("isDev");
endpoints =                           json.GetStringList("endpoints");
// The selector turns any element that is not a JDictionary into null instead of failing the cast.
services =                            json.GetList<JDictionary>("services", x=>x as JDictionary);
	}

	public static DiscoverZalsabexCore FromJson(object json) {
		return new DiscoverZalsabexCore(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
json.Add("coreId",                          coreId);
json.Add("machineId",                       machineId);
json.Add("name",                            name);
json.Add("platform",                        platform);
json.Add("osVersion",                       osVersion);
json.Add("machineVersion",                  machineVersion);
json.Add("displayVersion",                  displayVersion);
json.Add("product",                         product);
json.Add("deviceType",                      deviceType);
json.Add("deviceClass",                     deviceClass);
json.Add("isDev",                           isDev);
json.Add("endpoints",                       new JList(endpoints));
json.Add("services",                        new JList(services));
return json;
	}
}

//CLASS AnnounceRequest: POSO for [REQ] ROOT type
public class AnnounceRequest
{
	/// <summary>
	/// The root object that Proxy.Announce serializes, with the core nested under the key "core".
	/// </summary>
	public AnnounceZalsabexCore core { get; set; }

	public AnnounceRequest() { }
	AnnounceRequest(object json)
	{
// The nested value goes straight to AnnounceZalsabexCore.FromJson, whatever GetObject returns for
// it.
core =                                AnnounceZalsabexCore.FromJson(json.GetObject("core"));
	}

	public static AnnounceRequest FromJson(object json) {
		return new AnnounceRequest(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
// core must be assigned before serializing, because a null core makes core.ToJson() throw
// NullReferenceException.
json.Add("core",                            core.ToJson());
return json;
	}
}

//CLASS DiscoverResponse: POSO for [RESP] ROOT type
public class DiscoverResponse
{
	/// <summary>
	/// Has no initializer, unlike the core types' lists, so cores stays null until it is assigned
	/// or parsed.
	/// </summary>
	public IList<DiscoverZalsabexCore> cores { get; set; }

	public DiscoverResponse() { }
	DiscoverResponse(object json)
	{
// Each element is parsed independently, one DiscoverZalsabexCore per entry in order.
cores =                               json.GetList("cores",x=>DiscoverZalsabexCore.FromJson(x));
	}

	public static DiscoverResponse FromJson(object json) {
		return new DiscoverResponse(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
// Each core is serialized through its own ToJson. A null cores makes Select throw
// ArgumentNullException.
json.Add("cores",                           new JList(cores.Select(x=>x.ToJson())));
return json;
	}
}

//CLASS KeypairResponse: POSO for [RESP] ROOT type
public class KeypairResponse
{
	/// <summary>
	/// Returned by both keypair calls in Proxy, which differ only in the path they request.
	/// </summary>
	public string keypairId { get; set; }
	public TransmitKey transmitKey { get; set; }
	public ReceiveKey receiveKey { get; set; }

	public KeypairResponse() { }
	KeypairResponse(object json)
	{
keypairId =                           json.GetString("keypairId");
// Each key is parsed from its own nested object, so the two keys are independent instances.
transmitKey =                         TransmitKey.FromJson(json.GetObject("transmitKey"));
receiveKey =                          ReceiveKey.FromJson(json.GetObject("receiveKey"));
	}

	public static KeypairResponse FromJson(object json) {
		return new KeypairResponse(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
json.Add("keypairId",                       keypairId);
// Both keys must be set before serializing, since a null key throws NullReferenceException at its
// ToJson call.
json.Add("transmitKey",                     transmitKey.ToJson());
json.Add("receiveKey",                      receiveKey.ToJson());
return json;
	}
}

//CLASS TransmitKey: POSO for [RESP] type
public class TransmitKey
{
	public string publicKey { get; set; }
	/// <summary>
	/// The validity bounds are kept as plain strings and are never parsed or compared in this code.
	/// </summary>
	public string validFrom { get; set; }
	public string validTo { get; set; }

	public TransmitKey() { }
	TransmitKey(object json)
	{
publicKey =                           json.GetString("publicKey");
validFrom =                           json.GetString("validFrom");
validTo =                             json.GetString("validTo");
	}

	public static TransmitKey FromJson(object json) {
		return new TransmitKey(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
json.Add("publicKey",                       publicKey);
json.Add("validFrom",                       validFrom);
json.Add("validTo",                         validTo);
return json;
	}
}

//CLASS ReceiveKey: POSO for [RESP] type
public class ReceiveKey
{
	public string publicKey { get; set; }
	/// <summary>
	/// This is the one field that TransmitKey lacks; ToJson writes it out along with the public
	/// fields.
	/// </summary>
	public string privateKey { get; set; }
	public string validFrom { get; set; }
	public string validTo { get; set; }

	public ReceiveKey() { }
	ReceiveKey(object json)
	{
publicKey =                           json.GetString("publicKey");
privateKey =                          json.GetString("privateKey");
validFrom =                           json.GetString("validFrom");
validTo =                             json.GetString("validTo");
	}

	public static ReceiveKey FromJson(object json) {
		return new ReceiveKey(json);
	}	

	public JDictionary ToJson()
	{
		var json = new JDictionary();
		
json.Add("publicKey",                       publicKey);
json.Add("privateKey",                      privateKey);
json.Add("validFrom",                       validFrom);
json.Add("validTo",                         validTo);
return json;
	}
}

}
