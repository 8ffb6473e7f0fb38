/*
 * Plain data holders for automatic backup settings and restore listings, with no logic of their
 * own. The edit class mirrors the full config, but its int fields are nullable so that an edit can
 * hold only some settings. RestoreItem keeps the local date and the UTC date side by side.
 */
using System;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByVal ]
	public sealed class AutomaticBackupDestinationEditConfig
	{
		public int? SecondsAfterMidnightUtc { get; set;  }
		public int? SecondsBetweenBackups { get; set; }
		public int? NumberOfBackupsKept { get; set; }
		/// <summary>
		/// Location has no nullable form, so this separate flag stands beside it where the int
		/// fields use null instead.
		/// </summary>
		public bool HasLocation { get; set; }
		public FileSystemEntry Location { get; set; }
	}

	[ByVal ]
	public sealed class AutomaticBackupDestinationConfig
	{
		public int SecondsAfterMidnightUtc { get; set; }
		public int SecondsBetweenBackups { get; set; }
		public int NumberOfBackupsKept { get; set; }
		public FileSystemEntry Location { get; set; }
	}

	[ByVal ]
	public sealed class RestoreItem
	{
		public string MachineName { get; set;  }
		public string MachineId { get; set; }
		public string BackupName { get; set; }
		public DateTime Date { get; set; }
		public DateTime DateUtc { get; set; }
		public string Description { get; set; }
	}
}
