using System;
using Base;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
interface IZoneDisplay
{
	string Type { get; }
	string UniqueId { get; }

	// Reports the currently active zone via this display, null if there is no such zone.
	Sooid? ActiveZoneId { get; }

    bool SupportsEnableDisable { get; }

	string AutoName { get; }
	/// <summary>
	/// Defaults to AutoName unless an implementation overrides it.
	/// </summary>
	string LegacyAutoName { get { return AutoName; } }

	Sooid? AssociatedEndpointId { get; }
	/// <summary>
	/// Displays opt in to auto-enable. By default they do not.
	/// </summary>
	bool WantsAutoEnable { get { return false; } }

	Product Product { get; }

    void Activate(Sooid zone_id, JDictionary settings, ResultCallback cb_result);
	void Deactivate(ResultCallback cb_result);

	void UpdateSettings(JDictionary settings, ResultCallback cb_result);

	/// <summary>
	/// Passes the display that changed.
	/// </summary>
	event Action<IZoneDisplay> Changed;
}

}
