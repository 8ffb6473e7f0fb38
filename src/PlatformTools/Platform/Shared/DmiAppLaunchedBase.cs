/*
 * Collects the same DMI fields as DeviceMapShared, but reads them through an IAppLaunchedSource.
 * It writes a machine_model string and three JSON-encoded strings for board, machine and BIOS data
 * to an IAppLaunchedSink. Each ReadDmi call sits in its own try block, so a failing field only
 * omits its key. AddGpus does nothing by default.
 */
using System;
using Zalsabex;
using Zalsabex.Client;
using Base;

namespace PlatformTools.Platform.Shared;

public abstract class DmiAppLaunchedBase : IAppLaunchedPlatform
{
    public virtual void AddGpus(IAppLaunchedSource src, IAppLaunchedSink sink)
    {
    }

    public virtual void AddMachineProperties(IAppLaunchedSource src, IAppLaunchedSink sink)
    {
        // If the source reports no DMI, no machine properties at all are sent to the sink.
        if (src.HasDmi)
        {
            var model = "";
            try
            {
                model = model.Trim() + ' ' + src.ReadDmi("sys_vendor");
            }
            catch
            {
            }

            try
            {
                // The raw ReadDmi results are not trimmed here. The Trim calls around the
                // concatenation remove the whitespace instead.
                model = model.Trim() + ' ' + src.ReadDmi("product_name");
            }
            catch
            {
            }

            model = model.Trim();
            // machine_model is set only when at least one of the two reads produced non-blank
            // text.
            if (model != "")
                sink.SetString("machine_model", model);

            JDictionary dmiinfo = new JDictionary();

            try
            {
                dmiinfo["name"] = src.ReadDmi("board_name").Trim();
            }
            catch { }
            try
            {
                dmiinfo["serial"] = src.ReadDmi("board_serial").Trim();
            }
            catch { }
            try
            {
                dmiinfo["vendor"] = src.ReadDmi("board_vendor").Trim();
            }
            catch { }
            try
            {
                dmiinfo["version"] = src.ReadDmi("board_version").Trim();
            }
            catch { }
            // The dictionary is encoded and sent even when every read failed and it is empty.
            sink.SetString("board_info_json", JSON.JsonEncode(dmiinfo, false, false));

            // A fresh dictionary per group matters here. If, for example, the product serial read
            // failed, a reused dictionary would still hold the board serial and send it as machine
            // data.
            dmiinfo = new JDictionary();

            try
            {
                dmiinfo["vendor"] = src.ReadDmi("sys_vendor").Trim();
            }
            catch { }
            try
            {
                dmiinfo["family"] = src.ReadDmi("product_family").Trim();
            }
            catch { }
            try
            {
                dmiinfo["name"] = src.ReadDmi("product_name").Trim();
            }
            catch { }
            try
            {
                dmiinfo["serial"] = src.ReadDmi("product_serial").Trim();
            }
            catch { }
            try
            {
                dmiinfo["sku"] = src.ReadDmi("product_sku").Trim();
            }
            catch { }
            try
            {
                dmiinfo["uuid"] = src.ReadDmi("product_uuid").Trim();
            }
            catch { }
            try
            {
                dmiinfo["version"] = src.ReadDmi("product_version").Trim();
            }
            catch { }
            sink.SetString("machine_info_json", JSON.JsonEncode(dmiinfo, false, false));

            dmiinfo = new JDictionary();

            try
            {
                dmiinfo["date"] = src.ReadDmi("bios_date").Trim();
            }
            catch { }
            try
            {
                dmiinfo["vendor"] = src.ReadDmi("bios_vendor").Trim();
            }
            catch { }
            try
            {
                dmiinfo["version"] = src.ReadDmi("bios_version").Trim();
            }
            catch { }
            sink.SetString("bios_info_json", JSON.JsonEncode(dmiinfo, false, false));
        }
    }
}
