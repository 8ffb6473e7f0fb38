/*
 * Exposes Work members to script code and adds a localized description lookup.
 */
using System;
using Zendazo;
using QuameRio;
using Zalsabex.Broker.Api;
using Base;
using System.Text.Json;
using Zalsabex.FileSystem;


namespace Eldelin.Client.Models
{
	[Extension(typeof(Work))]
	[ExposeProperty("is_available", "IsAvailable")]
	[ExposeProperty("parts", "Parts")]
	[ExposeProperty("source_work_ids", "SourceWorkIds")]
	[ExposeProperty("external_work_id", "ExternalWorkId")]
	[ExposeProperty("is_export_supported", "IsExportSupported")]
	public static class brooexposure_BROKERWork
	{
		/// <summary>
		/// Asks for "description" text by external and local work id, and delivers it through cb.
		/// </summary>
		public static void method_get_localized_description(this Work work, Action<LocalizedDescriptionContainer> cb)
		{
			RootBase.Instance.Localization.GetLocalizedTextForBroo(work.ExternalWorkId, work.WorkId, "description", cb);
		}
	}
}
