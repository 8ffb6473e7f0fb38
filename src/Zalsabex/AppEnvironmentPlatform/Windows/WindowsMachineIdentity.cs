/*
 * Produces and persists a machine identifier on Windows. The hardware UUID reported by WMI is
 * turned into a Guid, while a separately stored identifier string is read from and written to the
 * current user's registry under Software.
 */
namespace Zalsabex.AppEnvironmentPlatform.Windows
{
    using System;
    using System.Management;
    using Microsoft.Win32;
    using Zalsabex.AppEnvironmentPlatform.Shared;

    public sealed class WindowsMachineIdentity : DesktopMachineIdentityBase
    {
        public override Guid? GetOSIdentifier()
        {
            try
            {
                ManagementClass mc = new ManagementClass("Win32_ComputerSystemProduct");
                // The first instance with a non-null UUID wins; any exception from the WMI query
                // is logged as a warning and the method returns null.
                foreach (ManagementObject o in mc.GetInstances())
                {
                    string uuid = o.Properties["UUID"]?.Value?.ToString();
                    if (uuid != null) return StringHash.StringToGuid(uuid);
                }
            }
            catch (Exception ex)
            {
                MachineIdentityHelpers.WARNING($"Failed to read Windows uuid: {ex}");
            }
            return null;
        }

        public override string ReadStoredIdentifier()
        {
            try
            {
                // Two keys are checked in order, so a value under the first is returned even when
                // the second also has one; any exception, including a missing Software key, ends
                // in null.
                RegistryKey storageKeyV1 = Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Eldelin");
                if (storageKeyV1 != null)
                {
                    object addressObject = storageKeyV1.GetValue("physical_address");
                    if (addressObject != null) return addressObject.ToString().Trim();
                }

                RegistryKey storageKeyV2 = Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Windows-SLS");
                if (storageKeyV2 != null)
                {
                    object addressObject = storageKeyV2.GetValue("physical_address");
                    if (addressObject != null) return addressObject.ToString().Trim();
                }
            }
            catch
            {
            }
            return null;
        }

        public override void WriteStoredIdentifier(string addressOrGuid)
        {
            // Writes only to the second key read above, so an existing value under the first key
            // still wins on the next read; exceptions here are not caught.
            RegistryKey storageKey = Registry.CurrentUser.OpenSubKey("Software", true).CreateSubKey("Windows-SLS");
            storageKey.SetValue("physical_address", addressOrGuid);
        }
    }
}
