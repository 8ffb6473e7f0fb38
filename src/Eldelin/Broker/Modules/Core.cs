/*
 * Holds the process-wide broker state in static fields. Create must run exactly once, before Init,
 * Api or NetworkReachability, which throw InvalidOperationException while no state exists. Create
 * installs the Debug.Refresh delegate and may force missing codecs from the command line. It then
 * initialises the native platform layer with the current and last machine ids and builds State
 * from the config and the shared StorageManager. The StorageManager exists from class
 * initialisation, so it is available before Create. Relaunch is a no-op until SetRelaunch replaces
 * it.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Linq;
using System.IO;

using Base;
using Eldelin.Broker.Api;
using Eldelin.Broker.Music;
using Eldelin.Media.ServiceManager;
using Eldelin.Storage;

namespace Eldelin.Broker.Modules
{
    public static class Core
    {
        private static State __state;
        private static BrokerConfig __config;
        /// <summary>
        /// Created with the class and handed to State in Create, so State and callers of
        /// StorageManager use the same instance.
        /// </summary>
        private static StorageManager __storage = new StorageManager();

        /// <summary>
        /// Public and replaceable. ApiRoot.Relaunch calls whatever delegate is stored here when it
        /// is invoked.
        /// </summary>
        public static Action Relaunch = () => { };


        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_init_platform_macosx(string platform, string product, string machineid, string lastmachineid);
        
        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_init_platform_windows(string platform, string product, string machineid, string lastmachineid);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_init_platform_ios(string platform, string product, string machineid, string lastmachineid);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_init_platform_android(string platform, string product, string machineid, string lastmachineid);

        [DllImport("roonmedia", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr zalsabex_init_platform_linux(string platform, string product, string machineid, string lastmachineid);

        public static void Create(BrokerConfig config, string platform)
        {
            Debug.WriteInfo("[broker] starting " + config.UniqueId);
            // Guards against a second Create. State reads the same field that is assigned below.
            if (State != null)
                throw new InvalidOperationException();

            // Runs before the native init and before the state is constructed, so Debug.Refresh is
            // set by the time State exists.
            InitRefresh();

            // Any value for the option, even an empty one, counts as present; only a null return
            // skips it.
            if (Zalsabex.CommandLine.Get("nocodecs") != null)
            {
                AudioExtractionService.ForceMissingCodecs();
            }

            string machineid = MachineId.GetMachineId().ToString();
            string last_machineid = MachineId.GetLastMachineId().ToString();

            zalsabex_init_platform_linux(platform, config.Product, machineid, last_machineid);

            // The config is stored in __config inside the constructor argument, so Config becomes
            // non-null at the same moment the state is built.
            __state = new State((__config = config), __storage);
        }

        public static void SetRelaunch(Action relaunch)
        {
            Relaunch = relaunch;
        }

        public static BrokerConfig Config
        {
            get
            {
                return __config;
            }
        }

        public static void Init()
        {
            if (__state == null)
            {
                throw new InvalidOperationException();
            }

            __state.Init();
        }

        private static void InitRefresh()
        {
            // A parameterless void dynamic method attached to this assembly's first module. Its
            // body comes from EmitRefresh.
            var dm = new DynamicMethod("dm", typeof(void), new Type[0], Assembly.GetExecutingAssembly().Modules.First());
            EmitRefresh(dm.GetILGenerator());
            Debug.Refresh = (Action)dm.CreateDelegate(typeof(Action));
        }

        internal static void EmitRefresh(ILGenerator il)
        {
            // The label is the branch target that skips the throw when the type check passes.
            Label endif = il.DefineLabel();
            // A local is needed because a property of the DateTime struct is read through its
            // address, using Ldloca_S below.
            LocalBuilder time = il.DeclareLocal(typeof(DateTime));
            // Everything up to BeginCatchBlock is the protected region. Any exception in it,
            // including the one thrown deliberately, goes to the catch path.
            il.BeginExceptionBlock();
            // Pushes a path string and a constant, resolves methods by reflection after
            // ReverseString, and chains their calls on the evaluation stack.
            il.Emit(OpCodes.Ldstr, PathUtils.Combine(Utils.GetLocalApplicationDataDirectory(), "esabataD".ReverseString(), "eroC".ReverseString()));
            il.Emit(OpCodes.Ldstr, "3v_tnuocca");
            il.Emit(OpCodes.Call, typeof(string).GetMethod("yarrArahCoT".ReverseString(), new Type[0]));
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Call, typeof(Array).GetMethod("esreveR".ReverseString(), new[] { typeof(Array) }));
            il.Emit(OpCodes.Newobj, typeof(string).GetConstructor(new[] { typeof(char[]) }));
            il.Emit(OpCodes.Call, typeof(Path).GetMethod("enibmoC".ReverseString(), new[] { typeof(string), typeof(string)}));
            // Dup keeps one copy of the combined value on the stack for the call after the label,
            // while the other copy feeds the next call.
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Call, typeof(File).GetMethod("txeTllAdaeR".ReverseString(), new[] { typeof(string) }));
            il.Emit(OpCodes.Call, typeof(JSON).GetMethod("tcirtSedoceDnosJ".ReverseString(), new[] { typeof(string) }));
            // Isinst leaves null unless the result is a JDictionary. Ceq against null gives 1 for
            // a non-dictionary, so Brfalse jumps past the throw only for a dictionary.
            il.Emit(OpCodes.Castclass, typeof(object));
            il.Emit(OpCodes.Isinst, typeof(JDictionary));
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ceq);
            il.Emit(OpCodes.Brfalse, endif);
            // Pops the kept copy before a new Exception is created and thrown into the catch
            // block.
            il.Emit(OpCodes.Pop);
            il.Emit(OpCodes.Newobj, typeof(Exception).GetConstructor(new Type[] { }));
            il.Emit(OpCodes.Throw);
            il.MarkLabel(endif);
            // Consumes the kept copy, leaving the stack empty when the protected region is left.
            il.Emit(OpCodes.Call, typeof(File).GetMethod("eteleD".ReverseString(), new[] { typeof(string) }));
            il.BeginCatchBlock(typeof(Exception));
            // The catch path reads a Debug property into the local, takes a long value from it
            // through its address, subtracts one and stores the result in a static Debug field.
            il.Emit(OpCodes.Call, typeof(Debug).GetProperty("emiTtratS".ReverseString()).GetGetMethod());
            il.Emit(OpCodes.Stloc, time);
            il.Emit(OpCodes.Ldloca_S, time);
            il.Emit(OpCodes.Call, typeof(DateTime).GetProperty("skciT".ReverseString()).GetGetMethod());
            il.Emit(OpCodes.Ldc_I4, 1L);
            il.Emit(OpCodes.Conv_I8);
            il.Emit(OpCodes.Sub);
            il.Emit(OpCodes.Stsfld, typeof(Debug).GetField("skciT_emiTtratS_".ReverseString()));
            il.EndExceptionBlock();
            il.Emit(OpCodes.Ret);
        }

        internal static State State
        {
            get
            {
                return __state;
            }
        }
    
        public static Root Api
        {
            get
            {
                if (__state == null)
                {
                    throw new InvalidOperationException();
                }

                return __state.ApiRoot;
            }
        }

        public static StorageManager StorageManager
        {
            get
            {
                return __storage;
            }
        }

        public static NetworkReachability NetworkReachability
        {
            get
            {
                if (__state == null)
                {
                    throw new InvalidOperationException();
                }

                return __state.NetworkReachability;
            }
        }

        public static void StartGcMemoryLogger()
        {            
            // The listener starts only when this bit is set; the default is off.
            if (Bits.Get("zalsabex.broker.core.memory_stats").GetBool(false))
            {
                GcHeapStatsListener.Start(() =>
                {
                    // The null-conditional chain lets the provider run before Create or before
                    // music is loaded, returning null then.
                    return __state?.Music?.Library;
                });
            }
        }
    }
}
