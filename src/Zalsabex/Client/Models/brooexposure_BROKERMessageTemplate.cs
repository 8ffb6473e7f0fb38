/*
 * Exposes a message template's key, and decodes its TemplateJson string into a map for the binding
 * layer on each read.
 */
using System;
using Base;
using Zendazo;
using Zendazo.Runtime;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;

namespace Zalsabex.Client.Models;

[Extension(typeof(Zalsabex.Broker.Api.MessageTemplate))]
[ExposeProperty("key", "Key")]
public static class brooexposure_BROKERMessageTemplate
{
	public static ZendazoMap property_get_template_data(Zalsabex.Broker.Api.MessageTemplate mt)
	{
		return BrooJSON.Convert((JDictionary)JSON.JsonDecode(mt.TemplateJson));
	}
}
