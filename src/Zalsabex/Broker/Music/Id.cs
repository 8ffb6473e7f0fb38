/*
 * Five data-contract classes hold compact copies of persistent track, album, performer, work and
 * performance ids. Each class has two constructors. The parameterless one leaves every property
 * unset. The other copies from the matching persistent id: it keeps the broker Guid as is and
 * passes the library, service and external ids through TinySooid.Get to get longs. The persistent
 * id's external id collection must not be null, because Select throws ArgumentNullException on a
 * null source.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music {
	// Zalsabex.Broker.Music ids

	[SerializedType(
		ClassType = "Zalsabex.Broker.Music.TinyPersistentTrackId",
		NamespaceID = ApiContext.CoreNamespaceId)]
	[DataContract]
	public sealed class TinyPersistentTrackId {
		/// <summary>
		/// Every property stays at its default here, so ExternalTrackIds is null rather than empty
		/// until something assigns it.
		/// </summary>
		public TinyPersistentTrackId() { }

		public TinyPersistentTrackId(PersistentTrackId pid) {
			BrokerId = pid.BrokerId;
			LibraryTrackId = TinySooid.Get(pid.LibraryTrackId);
			ServiceTrackId = TinySooid.Get(pid.ServiceTrackId);
			// A null signature stays null instead of being wrapped. The cast to SHA1Hash? gives
			// both branches of the conditional the same nullable type.
			Signature = pid.Signature != null ? (SHA1Hash?)new SHA1Hash(pid.Signature) : null;
			// ToArray copies the ids in their source order into a fixed-size array. Add or Remove
			// through the IList property then throws NotSupportedException, though elements can
			// still be replaced.
			ExternalTrackIds = pid.ExternalTrackIds.Select((x) => TinySooid.Get(x)).ToArray();
		}

		[DataMember]
		public Guid? BrokerId { get; set; }

		[DataMember]
		public long? LibraryTrackId { get; set; }

		[DataMember]
		public long? ServiceTrackId { get; set; }

		[DataMember]
		public SHA1Hash? Signature { get; set; }

		/// <summary>
		/// This is an array when the id was copied from a PersistentTrackId, and null after the
		/// parameterless constructor.
		/// </summary>
		[DataMember]
		public System.Collections.Generic.IList<long> ExternalTrackIds { get; set; }

	}

	[SerializedType(
		ClassType = "Zalsabex.Broker.Music.TinyPersistentAlbumId",
		NamespaceID = ApiContext.CoreNamespaceId)]
	[DataContract]
	public sealed class TinyPersistentAlbumId {
		public TinyPersistentAlbumId() { }

		public TinyPersistentAlbumId(PersistentAlbumId pid) {
			BrokerId = pid.BrokerId;
			LibraryAlbumId = TinySooid.Get(pid.LibraryAlbumId);
			// As with tracks, the external ids become a fixed-size array in source order.
			ExternalAlbumIds = pid.ExternalAlbumIds.Select((x) => TinySooid.Get(x)).ToArray();
		}

		[DataMember]
		public Guid? BrokerId { get; set; }

		[DataMember]
		public long? LibraryAlbumId { get; set; }

		[DataMember]
		public System.Collections.Generic.IList<long> ExternalAlbumIds { get; set; }

	}

	[SerializedType(
		ClassType = "Zalsabex.Broker.Music.TinyPersistentPerformerId",
		NamespaceID = ApiContext.CoreNamespaceId)]
	[DataContract]
	public sealed class TinyPersistentPerformerId {
		public TinyPersistentPerformerId() { }

		public TinyPersistentPerformerId(PersistentPerformerId pid) {
			BrokerId = pid.BrokerId;
			LibraryPerformerId = TinySooid.Get(pid.LibraryPerformerId);
			// The same fixed-size array copy of the external ids as for tracks and albums.
			ExternalPerformerIds = pid.ExternalPerformerIds.Select((x) => TinySooid.Get(x)).ToArray();
		}

		[DataMember]
		public Guid? BrokerId { get; set; }

		[DataMember]
		public long? LibraryPerformerId { get; set; }

		[DataMember]
		public System.Collections.Generic.IList<long> ExternalPerformerIds { get; set; }

	}

	[SerializedType(
		ClassType = "Zalsabex.Broker.Music.TinyPersistentWorkId",
		NamespaceID = ApiContext.CoreNamespaceId)]
	[DataContract]
	public sealed class TinyPersistentWorkId {
		public TinyPersistentWorkId() { }

		public TinyPersistentWorkId(PersistentWorkId pid) {
			BrokerId = pid.BrokerId;
			LibraryWorkId = TinySooid.Get(pid.LibraryWorkId);
			// The same array copy; a null ExternalWorkIds on the source makes Select throw.
			ExternalWorkIds = pid.ExternalWorkIds.Select((x) => TinySooid.Get(x)).ToArray();
		}

		[DataMember]
		public Guid? BrokerId { get; set; }

		[DataMember]
		public long? LibraryWorkId { get; set; }

		[DataMember]
		public System.Collections.Generic.IList<long> ExternalWorkIds { get; set; }

	}

	[SerializedType(
		ClassType = "Zalsabex.Broker.Music.TinyPersistentPerformanceId",
		NamespaceID = ApiContext.CoreNamespaceId)]
	[DataContract]
	public sealed class TinyPersistentPerformanceId {
		public TinyPersistentPerformanceId() { }

		public TinyPersistentPerformanceId(PersistentPerformanceId pid) {
			BrokerId = pid.BrokerId;
			LibraryPerformanceId = TinySooid.Get(pid.LibraryPerformanceId);
			// The same array copy; a null ExternalPerformanceIds on the source makes Select throw.
			ExternalPerformanceIds = pid.ExternalPerformanceIds.Select((x) => TinySooid.Get(x)).ToArray();
		}

		[DataMember]
		public Guid? BrokerId { get; set; }

		[DataMember]
		public long? LibraryPerformanceId { get; set; }

		[DataMember]
		public System.Collections.Generic.IList<long> ExternalPerformanceIds { get; set; }

	}

}
