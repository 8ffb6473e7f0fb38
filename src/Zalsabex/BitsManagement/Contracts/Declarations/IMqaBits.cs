/*
 * Declares the MQA settings: a device exclusion list, the decoder switch, and the switch that
 * exposes a user setting.
 */
namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.mqa")]
public interface IMqaBits : ITypedBitGroup
{
	/// <summary>
	/// HidBlacklist has no getter body, so every implementation must supply it; DefaultJson gives
	/// an empty JSON array, so no device is excluded by default.
	/// </summary>
	[Bit("USB ID blacklist for MQA HID support")]
	[DefaultJson("[]")]
	object HidBlacklist { get; }

	[Bit("prod bit for MQA decoding.")]
	[Generation("prod", Reason = "[INFERRED] The code reads the .prod path, so the rules on the original path must not carry over.")]
	bool Decoder { get => true; }

	[Bit("We think that a very small number of DACs may be unable to tolerate MQA device probing. This exposes a checkbox that lets MQA USB support be turned off by the user in case someone ends up in that situation. I hope to never turn this bit on at all, but we'll see how it goes.")]
	bool SettingForMqaUsbSupport { get => false; }
}
