/*
 * Builds a credit from a metadata message, keeping the performer id, the role text and a credit
 * type, and gives it value equality over all three fields. When the message carries no explicit
 * type, one is derived from the role text through `CreditRoleHelper`, then mapped one-to-one onto
 * the broker's own `CreditType`.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Base;
using MsgMetadata = Eldelin.Msg.Metadata;
using Zalsabex.Broker.Api;
using Zalsabex.Logging;

namespace Zalsabex.Broker.Music
{
	public struct CreditData : IEquatable<CreditData>
	{
		public CreditData(Eldelin.Msg.Metadata.Credit credit)
		{
			Role = credit.Role;
			PerformerId = TinySooid.Get(credit.PerformerId);
			// `Role` is assigned first because it is passed on here to derive the type when
			// `credit.Type` is null.
			Type = DefaultCreditType(Role, credit.Type);
		}

		/// <summary>
		/// An explicit `type` wins; only a null `type` falls back to the role lookup. For example,
		/// a null type with role "Composer" uses whatever the helper returns for that role. Any
		/// enum value without a case below throws, so a newly added message type needs a case here.
		/// </summary>
		static CreditType DefaultCreditType(string role, Eldelin.Msg.Metadata.CreditType? type = null)
		{
			switch (type ?? CreditRoleHelper.ToMETAMSG(CreditRoleHelper.GetType(role))) {
			case Eldelin.Msg.Metadata.CreditType.Performer: return CreditType.Performer;
			case Eldelin.Msg.Metadata.CreditType.Composer: return CreditType.Composer;
			case Eldelin.Msg.Metadata.CreditType.Publisher: return CreditType.Publisher;
			case Eldelin.Msg.Metadata.CreditType.Lyricist: return CreditType.Lyricist;
			case Eldelin.Msg.Metadata.CreditType.Contributor: return CreditType.Contributor;
			case Eldelin.Msg.Metadata.CreditType.Supervisor: return CreditType.Supervisor;
			case Eldelin.Msg.Metadata.CreditType.Speaker: return CreditType.Speaker;
			case Eldelin.Msg.Metadata.CreditType.Unknown: return CreditType.Unknown;
			case Eldelin.Msg.Metadata.CreditType.Conductor: return CreditType.Conductor;
			case Eldelin.Msg.Metadata.CreditType.MainPerformer: return CreditType.MainPerformer;
			case Eldelin.Msg.Metadata.CreditType.Ensemble: return CreditType.Ensemble;
			case Eldelin.Msg.Metadata.CreditType.Production: return CreditType.Production;
			case Eldelin.Msg.Metadata.CreditType.Writer: return CreditType.Writer;
			case Eldelin.Msg.Metadata.CreditType.Engineer: return CreditType.Engineer;
			case Eldelin.Msg.Metadata.CreditType.Producer: return CreditType.Producer;
			case Eldelin.Msg.Metadata.CreditType.Other: return CreditType.Other;
			default: throw new InvalidOperationException();
			}
		}

		public long PerformerId;
		public string Role;
		public CreditType Type;

		public bool Equals(CreditData other)
		{
			return other.PerformerId == PerformerId && other.Role == Role && other.Type == Type;
		}

		public override bool Equals(object o)
		{
			if (o is CreditData) {
				var other = (CreditData)o;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// XOR of the three field hashes, so equal credits always hash alike, as dictionary and
			// set use requires.
			return PerformerId.GetHashCode() ^ Role.GetHashCode() ^ Type.GetHashCode();
		}
	}
}
