/*
 * A part of a section: id, sequence number, title, first line, role, an alternate flag and a
 * nullable importance.
 */
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface Part
	{
		// Accessors
		// --- Metadata ---
		long PartId
		{
			get;
		}
		Section Section
		{
			get;
		}
		int SequenceNumber
		{
			get;
		}
		string Title
		{
			get;
		}
		bool IsAlternate
		{
			get;
		}
		string FirstLine
		{
			get;
		}
		string Role
		{
			get;
		}
		int? Importance
		{
			get;
		}
		// Methods
		// Events
	}
	#endregion
}
