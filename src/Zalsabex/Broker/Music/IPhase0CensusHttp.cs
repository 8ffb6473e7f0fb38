using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Posts a phase 0 census document and answers the HTTP status code.
	/// </summary>
	internal interface IPhase0CensusHttp
	{
		int PostJson(string url, IDictionary<string, string> headers, JDictionary body);
	}
}
