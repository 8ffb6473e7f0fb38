/*
 * Maps between numeric type ids and the two registered NSObject subclasses, Helper as 0 and
 * NotificationReceiver as 1, in both directions. It also hands unmanaged function lookups to
 * LookupUnmanagedFunctionImpl and builds managed wrappers around native handles.
 */
namespace ObjCRuntime {
	using System;

	public sealed partial class __Registrar__ : IManagedRegistrar {
		nint IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id)
		{
			return LookupUnmanagedFunctionImpl (symbol, id);
		}

		RuntimeTypeHandle IManagedRegistrar.LookupType (uint id)
		{
			// Id 0 and any unknown id both resolve to Helper, so this lookup never fails.
			switch (id) {
			case 1:
				return typeof(global::PlatformTools.Platform.MacOS.MacIpc.NotificationReceiver).TypeHandle;
			case 0:
			default:
				return typeof(global::PlatformTools.Platform.MacOS.MacSystemNotification.Helper).TypeHandle;
			}
		}

		uint IManagedRegistrar.LookupTypeId (RuntimeTypeHandle handle)
		{
			if (handle.Equals (typeof(global::PlatformTools.Platform.MacOS.MacSystemNotification.Helper).TypeHandle))
				return 0;
			if (handle.Equals (typeof(global::PlatformTools.Platform.MacOS.MacIpc.NotificationReceiver).TypeHandle))
				return 1;
			// uint.MaxValue marks a handle that is neither of the two registered types.
			return uint.MaxValue;
		}

		void IManagedRegistrar.RegisterWrapperTypes (global::System.Collections.Generic.Dictionary<RuntimeTypeHandle, RuntimeTypeHandle> type)
		{
		}

		INativeObject IManagedRegistrar.ConstructNSObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle)
		{
			// Only NotificationReceiver is rebuilt from a native handle, through its nint
			// constructor; Helper and any other type yield null.
			if (typeHandle.Equals (typeof(global::PlatformTools.Platform.MacOS.MacIpc.NotificationReceiver).TypeHandle)) return new global::PlatformTools.Platform.MacOS.MacIpc.NotificationReceiver ((nint) nativeHandle);
			return null;
		}

		INativeObject IManagedRegistrar.ConstructINativeObject (RuntimeTypeHandle typeHandle, NativeHandle nativeHandle, bool owns)
		{
			return null;
		}
	}
}
