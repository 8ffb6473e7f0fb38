/*
 * Carries Settings objects across the remoting layer and runs remote setter calls on them.
 * Serialize writes each property as a FlexInt field number from 1 to 34 followed by its value, and
 * ends with the number 0. A property is written only when it differs from its type's default: true
 * for booleans, nonzero for integers and enums, non-null for strings. The reader must therefore
 * treat every missing field as false, 0 or null. Call decodes arguments for method ids 30 to 40 in
 * the sender's order and calls the matching setter. Only the setters that take a callback pass
 * their outcome back through cb_result.
 */
using System;
using System.IO;

/// <summary>
/// Create and Populate work on the proxy type, while Serialize and Call work on the real Settings
/// object.
/// </summary>
public class Zalsabex_Broker_Api_Settings_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter {
        /// <summary>
        /// The context is passed on to every proxy that Create builds.
        /// </summary>
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        public
Zalsabex_Broker_Api_Settings_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx) {
                                _cx = cx;
                    }
        public object Create(long oid) {
        return new Zalsabex_Broker_Api_Settings_Proxy(_cx, oid);
        }

        /// <summary>
        /// obj must be a proxy that Create built; Populate hands the buffer and position to it, so
        /// pos ends past whatever the proxy reads.
        /// </summary>
        public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Zalsabex_Broker_Api_Settings_Proxy p = (Zalsabex_Broker_Api_Settings_Proxy)obj;
        p.Populate(props, initial, r, ref pos);
}

        /// <summary>
        /// Example: if only EnableServer is true and ParallelAnalysis is 4, the output is field 13
        /// with true, then field 25 with 4, then the 0 terminator; all other fields are left out.
        /// </summary>
        public void Serialize(object obj, System.IO.Stream stream) {
        Zalsabex.Broker.Api.Settings val = (Zalsabex.Broker.Api.Settings)obj;
        // A boolean is written only when true, so its value on the wire is always true; false is
        // shown by the field being absent.
        if(val.EnableValbedorStreamingSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableValbedorStreamingSupported, stream);
        }
        if(val.EnableValbedorStreamingDefault) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableValbedorStreamingDefault, stream);
        }
        if(val.EnableValbedorStreaming) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableValbedorStreaming, stream);
        }
        if(val.BitsEditorAllowed) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.BitsEditorAllowed, stream);
        }
        if(val.BitsEditorEnabled) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.BitsEditorEnabled, stream);
        }
        // Zero counts are left out, so a reader gets 0 when field 6 is absent.
        if(val.BitsOverrideCount != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(val.BitsOverrideCount, stream);
        }
        if(val.EnableSqueezeboxSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableSqueezeboxSupported, stream);
        }
        if(val.EnableSqueezeboxDefault) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableSqueezeboxDefault, stream);
        }
        if(val.EnableSqueezebox) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableSqueezebox, stream);
        }
        if(val.NetworkHasSqueezeboxActivity) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.NetworkHasSqueezeboxActivity, stream);
        }
        if(val.EnableServerSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableServerSupported, stream);
        }
        if(val.EnableServerDefault) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(12, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableServerDefault, stream);
        }
        if(val.EnableServer) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(13, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.EnableServer, stream);
        }
        if(val.UpdatesSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(14, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.UpdatesSupported, stream);
        }
        // Enums go on the wire as their integer value, and the member whose value is 0 is never
        // written.
        if((int)val.UpdateModeDefault != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(15, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.UpdateModeDefault, stream);
        }
        if((int)val.UpdateMode != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(16, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.UpdateMode, stream);
        }
        if(val.AnalysisSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(17, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.AnalysisSupported, stream);
        }
        if((int)val.AnalysisSpeedDefault != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(18, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.AnalysisSpeedDefault, stream);
        }
        if((int)val.AnalysisSpeed != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(19, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.AnalysisSpeed, stream);
        }
        if(val.OnDemandAnalysisSpeedSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(20, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.OnDemandAnalysisSpeedSupported, stream);
        }
        if((int)val.OnDemandAnalysisSpeedDefault != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(21, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.OnDemandAnalysisSpeedDefault, stream);
        }
        if((int)val.OnDemandAnalysisSpeed != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(22, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.OnDemandAnalysisSpeed, stream);
        }
        if(val.ParallelAnalysisSupported) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(23, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.ParallelAnalysisSupported, stream);
        }
        if(val.ParallelAnalysisDefault != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(24, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(val.ParallelAnalysisDefault, stream);
        }
        if(val.ParallelAnalysis != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(25, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(val.ParallelAnalysis, stream);
        }
        if(val.ParallelAnalysisMaxValue != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(26, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(val.ParallelAnalysisMaxValue, stream);
        }
        // Both schedule bounds count seconds after midnight, and a bound of 0 is left out like any
        // other zero integer.
        if(val.BackgroundWorkScheduledStartSecondsAfterMidnight != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(27, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(val.BackgroundWorkScheduledStartSecondsAfterMidnight, stream);
        }
        if(val.BackgroundWorkScheduledEndSecondsAfterMidnight != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(28, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(val.BackgroundWorkScheduledEndSecondsAfterMidnight, stream);
        }
        if(val.BackgroundWorkSchedulingDisabled) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(29, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(val.BackgroundWorkSchedulingDisabled, stream);
        }
        // Null strings are skipped, but an empty string is not null and is still written.
        if(val.MachineName != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(30, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.MachineName, stream);
        }
        if(val.MachineNameDefault != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(31, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.MachineNameDefault, stream);
        }
        if(val.MachineNameBase != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(32, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(val.MachineNameBase, stream);
        }
        if((int)val.DeviceClass != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(33, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.DeviceClass, stream);
        }
        if((int)val.DeviceType != 0) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(34, stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger((int)val.DeviceType, stream);
        }
        // Field number 0 is kept for the end marker, which is why numbering starts at 1; it is
        // written even when no field was.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

        /// <summary>
        /// Settings has no events to forward, so Bind and Unbind do nothing.
        /// </summary>
        public void Bind(object obj) {
        }
        public void Unbind(object obj) {
        }

        /// <summary>
        /// Each id reads its arguments from r at pos in order, so the sender must write them in
        /// that same order and with the same types.
        /// </summary>
        public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        Zalsabex.Broker.Api.Settings rogue = (Zalsabex.Broker.Api.Settings)obj;
            switch(methodid) {
        case 30: {
var enable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
rogue.SetEnableValbedorStreaming(enable);
    break;
}
    case 31: {
var enable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
rogue.SetBitsEditorEnabled(enable);
    break;
}
    case 32: {
var enable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
rogue.SetEnableSqueezebox(enable);
    break;
}
    case 33: {
var enable = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
rogue.SetEnableServer(enable);
    break;
}
    case 34: {
// The mode arrives as an integer and is cast back to the enum, matching how Serialize writes
// UpdateMode.
var mode = (Zalsabex.Broker.Api.UpdateMode)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
// SetUpdateMode finishes through a callback; success sends an empty reply, and failure is
// converted into a Result<byte[]>.
rogue.SetUpdateMode(mode, delegate(Base.Result result) {
    if(result.IsSuccess)
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    case 35: {
var speed = (Zalsabex.Broker.Api.AnalysisSpeed)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
rogue.SetAnalysisSpeed(speed);
    break;
}
    case 36: {
var speed = (Zalsabex.Broker.Api.AnalysisSpeed)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
rogue.SetOnDemandAnalysisSpeed(speed);
    break;
}
    // The count is passed to SetParallelAnalysis exactly as read.
    case 37: {
var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
rogue.SetParallelAnalysis(count);
    break;
}
    // The start is read before the end, so a sender that swaps them would pass them to the wrong
    // parameters of SetBackgroundWorkSchedule.
    case 38: {
var start_seconds = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
var end_seconds = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
rogue.SetBackgroundWorkSchedule(start_seconds, end_seconds);
    break;
}
    case 39: {
var disabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
rogue.SetBackgroundWorkSchedulingDisabled(disabled);
    break;
}
    case 40: {
var name = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
// Like SetUpdateMode, SetMachineName replies through cb_result with empty bytes on success or the
// converted failure.
rogue.SetMachineName(name, delegate(Base.Result result) {
    if(result.IsSuccess)
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(Zalsabex.Broker.Remoting.RemotingUtils.EmptyBytes));
    else
        cb_result((Base.Result<byte[]>)new Base.Result<byte[]>(result));
});
    break;
}
    // An id outside 30 to 40 throws MissingMethodException.
    default:
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
}
}
}
