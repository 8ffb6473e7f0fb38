/*
 * Reads Linux DMI values from the sysfs files under /sys/class/dmi/id into the caller's
 * JDictionary. It adds a combined machine_model string and three sub-dictionaries: board_info,
 * machine_info and bios_info. Each file is read in its own try block, so a missing or unreadable
 * file drops only that one key and the remaining reads still run.
 */
using System;
using System.IO;
using System.Text;
using Base;

namespace PlatformTools.Platform.Shared;

public static class DeviceMapShared
{
    public static void AddDmi(JDictionary myinfo)
    {
        // Without the DMI directory nothing is added to myinfo, not even the empty
        // sub-dictionaries.
        if (Directory.Exists("/sys/class/dmi/id"))
        {
            var model = "";
            try
            {
                // Trimming before each append removes the stray space and newlines. For example,
                // vendor "VendorX\n" gives " VendorX\n". Product "Box\n" is then appended to the
                // trimmed "VendorX", giving "VendorX Box\n", and the final Trim makes "VendorX
                // Box".
                model = model.Trim() + ' ' + File.ReadAllText("/sys/class/dmi/id/sys_vendor", System.Text.Encoding.UTF8);
            }
            catch
            {

            }

            try
            {
                model = model.Trim() + ' ' + File.ReadAllText("/sys/class/dmi/id/product_name", System.Text.Encoding.UTF8);
            }
            catch
            {
            }

            model = model.Trim();
            // When both reads fail or return only whitespace, machine_model is left unset rather
            // than written as an empty string.
            if (model != "")
                myinfo["machine_model"] = model;

            // Each board value is trimmed separately, and a failed read simply leaves its key out.
            // board_info is still stored below, even when every read failed and the dictionary is
            // empty.
            JDictionary dmiinfo = new JDictionary();

            try
            {
                dmiinfo["name"] = File.ReadAllText("/sys/class/dmi/id/board_name", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["serial"] = File.ReadAllText("/sys/class/dmi/id/board_serial", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["vendor"] = File.ReadAllText("/sys/class/dmi/id/board_vendor", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["version"] = File.ReadAllText("/sys/class/dmi/id/board_version", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            myinfo["board_info"] = dmiinfo;

            // A new dictionary is needed because the old one is now held by myinfo["board_info"].
            // Clearing or reusing it would change that entry as well.
            dmiinfo = new JDictionary();

            try
            {
                dmiinfo["vendor"] = File.ReadAllText("/sys/class/dmi/id/sys_vendor", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["family"] = File.ReadAllText("/sys/class/dmi/id/product_family", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["name"] = File.ReadAllText("/sys/class/dmi/id/product_name", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["serial"] = File.ReadAllText("/sys/class/dmi/id/product_serial", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["sku"] = File.ReadAllText("/sys/class/dmi/id/product_sku", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["uuid"] = File.ReadAllText("/sys/class/dmi/id/product_uuid", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["version"] = File.ReadAllText("/sys/class/dmi/id/product_version", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            myinfo["machine_info"] = dmiinfo;

            dmiinfo = new JDictionary();

            try
            {
                dmiinfo["date"] = File.ReadAllText("/sys/class/dmi/id/bios_date", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["vendor"] = File.ReadAllText("/sys/class/dmi/id/bios_vendor", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            try
            {
                dmiinfo["version"] = File.ReadAllText("/sys/class/dmi/id/bios_version", System.Text.Encoding.UTF8).Trim();
            }
            catch { }
            myinfo["bios_info"] = dmiinfo;
        }
    }
}
