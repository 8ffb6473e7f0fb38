/*
 * Adds a Work extension that asks RootBase's localization service for the work's description and
 * returns the result through a callback.
 */
using System;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	[Zendazo.Extension(typeof(Work))]
	[Zendazo.ExposeProperty("is_available",            "IsAvailable")]
	[Zendazo.ExposeProperty("parts",                   "Parts")]
	[Zendazo.ExposeProperty("source_work_ids",         "SourceWorkIds")]
	[Zendazo.ExposeProperty("external_work_id",        "ExternalWorkId")]
	[Zendazo.ExposeProperty("is_export_supported",     "IsExportSupported")]
	public static class brooexposure_BROKERWork
	{
        /// <summary>
        /// Passes the external and internal work ids with the key "description", and forwards the
        /// result to cb unchanged.
        /// </summary>
        public static void method_get_localized_description(this Work work, Action<LocalizedDescriptionContainer> cb)
        {
            RootBase.Instance.Localization.GetLocalizedTextForBroo(work.ExternalWorkId, work.WorkId, "description", result => { cb(result); }, null);
        }
	}
}
