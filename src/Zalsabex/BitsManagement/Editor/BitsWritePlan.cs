using Base;

namespace Zalsabex.BitsManagement.Editor;

/// <summary>What a write attempt becomes once the local policy has had its say.</summary>
/// <remarks>
/// <para>
/// A refusal is not an exception: it carries the one-line notice to show, so the editor reports
/// exactly why nothing was written.
/// </para>
/// </remarks>
public sealed record BitsWritePlan(string? Notice, object? Value, bool Remote, bool Appliance)
{
	/// <summary>The notice for a disallowed write.</summary>
	public const string NotAllowed = "this build does not allow bits edits — nothing was changed";

	/// <summary>Whether the attempt writes nothing at all.</summary>
	public bool Refused => !Remote && !Appliance;

	/// <summary>The plan for a proposed value.</summary>
	/// <param name="path">the bit being changed.</param>
	/// <param name="valueJson">the proposed value as JSON; unreadable is refused, null reads as JSON null.</param>
	/// <param name="scope">which peers the change applies to.</param>
	/// <param name="editsAllowed">the build's answer to whether the editor may change anything at all.</param>
	/// <param name="isProtected">true for a bit the editor will not write.</param>
	/// <param name="hasRemote">whether a remote peer is active at all.</param>
	/// <param name="hasAppliance">whether an appliance peer is active at all.</param>
	public static BitsWritePlan For(
		string path,
		string? valueJson,
		BitsEditorScope scope,
		bool editsAllowed,
		Func<string, bool> isProtected,
		bool hasRemote,
		bool hasAppliance)
	{
		ArgumentNullException.ThrowIfNull(isProtected);
		// An empty path is refused with no notice, so there is nothing to show.
		if (string.IsNullOrEmpty(path)) return Refuse(null);
		// The build-wide check comes before the per-bit one, so a locked build always shows the
		// general notice.
		if (!editsAllowed) return Refuse(NotAllowed);
		if (isProtected(path)) return Refuse($"{path} takes no override from the editor — nothing was changed");

		// A missing value is sent as JSON null; surrounding whitespace is trimmed first so " null
		// " also reads as null.
		string json = valueJson?.Trim() ?? "null";
		object? value = JSON.JsonDecode(json);
		// Decoding to null is only an error when the text was not literally "null"; otherwise it
		// is the intended null value.
		if (value is null && json != "null")
		{
			return Refuse($"could not read the value for {path} — nothing was changed");
		}

		(bool wantsRemote, bool wantsAppliance) = BitsEditTargets.For(scope);
		// A wanted peer that is not active is simply left out; if neither is active the plan
		// counts as Refused with no notice.
		return new BitsWritePlan(
			Notice: null,
			Value: value,
			Remote: wantsRemote && hasRemote,
			Appliance: wantsAppliance && hasAppliance);
	}

	private static BitsWritePlan Refuse(string? notice) => new(notice, null, false, false);

	/// <summary>The note that follows a written but unstored value; null when everything written is stored.</summary>
	/// <param name="remoteStores">whether the remote persists overrides in this run.</param>
	/// <param name="applianceStores">whether the appliance persists overrides in this run.</param>
	public string? UnstoredNotice(bool remoteStores, bool applianceStores)
	{
		// Only peers actually written count: an unwritten appliance adds no note even if it would
		// not store.
		string? peers = NotStored(Remote && !remoteStores, Appliance && !applianceStores);
		return peers is null ? null : $"applied, but {peers}";
	}

	/// <summary>The sentence naming the peers that do not keep what was just written; null when none miss.</summary>
	internal static string? NotStored(bool remote, bool appliance)
	{
		if (!remote && !appliance) return null;
		if (remote && appliance) return "this remote and the appliance do not store overrides in this run, so the edit lasts only until they restart";
		return $"{(remote ? "this remote" : "the appliance")} does not store overrides in this run, so the edit lasts only until it restarts";
	}
}
