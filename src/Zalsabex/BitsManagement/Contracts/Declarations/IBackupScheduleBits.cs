using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

/// <summary>
/// Group path for backup schedule settings. Both the days and the minutes readings use the same
/// period field on the settings page.
/// </summary>
[BitGroup("zalsabex.broker.backup")]
public interface IBackupScheduleBits : ITypedBitGroup
{
    // Time unit for the backup period setting: false means the period is in days, true means
    // the period is in minutes.
    [Bit("If set to true, value for 'backup period' in the settings page is interpreted as a number of minutes instead of a number of days")]
    public bool SetInMinutes => false;
}
