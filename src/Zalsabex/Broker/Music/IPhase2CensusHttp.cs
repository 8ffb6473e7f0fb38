using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Posts a phase 2 census document.
	/// </summary>
	internal interface IPhase2CensusHttp
	{
		Phase2HttpResponse PostJson(string url, IDictionary<string, string> headers, JDictionary body);
	}
}
