/*
 * Bridges a RootDesktop instance to the Broo runtime through static functions that the runtime's
 * Binding calls. Property getters read a member and wrap it with binding.MakeDynamic. Setters pass
 * the incoming Value through binding.CoerceValue with the member's declared type, then cast and
 * assign the result. The method_ functions invoke nothing: each returns a one-element array
 * holding a reflected RootDesktop instance method with an exact parameter list, and the caller
 * does the invoking. No state is kept between calls, so the functions can be called in any order.
 */
using System;
using Binding = Zendazo.Runtime.Binding;
using Value = Zendazo.Runtime.Value;
using Zendazo.Runtime;
using Zalsabex.Client;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.BitsManagement.Contracts;
using Zalsabex.Core;
using System.Collections.Generic;

/// <summary>
/// Static adapter that exposes Zalsabex.Client.RootDesktop to the Broo runtime. Every member casts
/// target to RootDesktop, so passing any other object throws InvalidCastException.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_RootDesktop {
	/// <summary>
	/// Reads the member at call time and hands it to MakeDynamic, so each get returns a Value built
	/// from the state at that moment.
	/// </summary>
	public static Value property_get_is_fullscreen(
		Binding binding, object target) {
		return binding.MakeDynamic(
			((Zalsabex.Client.RootDesktop) target).property_is_fullscreen);
	}

	public static Value property_get_enable_onscreen_keyboard(
		Binding binding, object target) {
		return binding.MakeDynamic(
			((Zalsabex.Client.RootDesktop) target).property_enable_onscreen_keyboard);
	}

	public static Value property_get_touchscreen_keyboard_is_showing(
		Binding binding, object target) {
		return binding.MakeDynamic(
			((Zalsabex.Client.RootDesktop) target).property_touchscreen_keyboard_is_showing);
	}

	/// <summary>
	/// Only a getter exists for this member here, and no property_set_ function is defined for it
	/// in this adapter.
	/// </summary>
	public static Value property_get_supports_android_raatserver_enabled(
		Binding binding, object target) {
		return binding.MakeDynamic(
			((Zalsabex.Client.RootDesktop) target).property_supports_android_raatserver_enabled);
	}


	/// <summary>
	/// CoerceValue converts the script Value toward the AddFilesCallback delegate type. The cast
	/// then needs the result to be that delegate or null, and anything else throws
	/// InvalidCastException. The two callback members have only setters here, so scripts can assign
	/// callbacks but cannot read them back.
	/// </summary>
	public static void property_set_new_files_callback(
		Binding binding, object target, Value val) {
		((Zalsabex.Client.RootDesktop) target).property_new_files_callback = (Zalsabex.Client.RootDesktop.AddFilesCallback) binding.CoerceValue(val, typeof(Zalsabex.Client.RootDesktop.AddFilesCallback));
	}

	public static void property_set_new_directory_callback(
		Binding binding, object target, Value val) {
		((Zalsabex.Client.RootDesktop) target).property_new_directory_callback = (Zalsabex.Client.RootDesktop.AddDirectoryCallback) binding.CoerceValue(val, typeof(Zalsabex.Client.RootDesktop.AddDirectoryCallback));
	}

	/// <summary>
	/// The cast to System.Boolean unboxes the coerced result, so that result must be a boxed bool.
	/// A null result throws NullReferenceException, and any other type throws InvalidCastException.
	/// The same holds for the other two Boolean setters below.
	/// </summary>
	public static void property_set_is_fullscreen(
		Binding binding, object target, Value val) {
		((Zalsabex.Client.RootDesktop) target).property_is_fullscreen = (System.Boolean) binding.CoerceValue(val, typeof(System.Boolean));
	}

	public static void property_set_enable_onscreen_keyboard(
		Binding binding, object target, Value val) {
		((Zalsabex.Client.RootDesktop) target).property_enable_onscreen_keyboard = (System.Boolean) binding.CoerceValue(val, typeof(System.Boolean));
	}

	public static void property_set_touchscreen_keyboard_is_showing(
		Binding binding, object target, Value val) {
		((Zalsabex.Client.RootDesktop) target).property_touchscreen_keyboard_is_showing = (System.Boolean) binding.CoerceValue(val, typeof(System.Boolean));
	}

	/// <summary>
	/// GetMethod matches parameter types exactly, so this finds only the overload taking
	/// IList&lt;Playlist&gt; and Action&lt;string&gt;. An overload taking List&lt;Playlist&gt;
	/// instead would not match. Public, NonPublic and Instance together find private instance
	/// methods but not static ones. If nothing matches, GetMethod returns null and the array holds
	/// a single null entry.
	/// </summary>
	public static System.Reflection.MethodBase[] method_dump_soundiiz_playlists() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_soundiiz_playlists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.Playlist> ), typeof(System.Action<System.String> ), }, null),
		};
	}
	/// <summary>
	/// Uses the same lookup pattern as the function above and differs only in the list's element
	/// type. Each dump function builds a new array on every call.
	/// </summary>
	public static System.Reflection.MethodBase[] method_dump_soundiiz_performers() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_soundiiz_performers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.PerformerBase> ), typeof(System.Action<System.String> ), }, null),
		};
	}
	public static System.Reflection.MethodBase[] method_dump_soundiiz_albums() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_soundiiz_albums", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.AlbumBase> ), typeof(System.Action<System.String> ), }, null),
		};
	}
	public static System.Reflection.MethodBase[] method_dump_soundiiz_tracks() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_soundiiz_tracks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.TrackBase> ), typeof(System.Action<System.String> ), }, null),
		};
	}



	/// <summary>
	/// The xls variants take an extra Boolean between the list and the callback, and their callback
	/// is Action&lt;string, string&gt; rather than Action&lt;string&gt;. The type array therefore
	/// has three entries in that order, and reordering them would make the lookup fail to match.
	/// </summary>
	public static System.Reflection.MethodBase[] method_dump_xls_playlists() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_xls_playlists", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.Playlist> ), typeof(System.Boolean) , typeof(System.Action<System.String, System.String> ), }, null),
		};
	}
	public static System.Reflection.MethodBase[] method_dump_xls_works() {
		return new System.Reflection.MethodBase[] {
			
				typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_xls_works", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.WorkBase> ), typeof(System.Boolean) , typeof(System.Action<System.String, System.String> ), }, null),
			
		};
	}
	public static System.Reflection.MethodBase[] method_dump_xls_performers() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_xls_performers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.PerformerBase> ), typeof(System.Boolean) , typeof(System.Action<System.String, System.String> ), }, null),
		};
	}
	public static System.Reflection.MethodBase[] method_dump_xls_tracks() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_xls_tracks", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.TrackBase> ), typeof(System.Boolean) , typeof(System.Action<System.String, System.String> ), }, null),
		};
	}
	public static System.Reflection.MethodBase[] method_dump_xls_albums() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_dump_xls_albums", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {typeof(IList<Zalsabex.Broker.Api.AlbumBase> ), typeof(System.Boolean) , typeof(System.Action<System.String, System.String> ), }, null),
		};
	}
	/// <summary>
	/// The empty Type array selects only the parameterless overload of method_quit, and any
	/// overload with parameters is passed over.
	/// </summary>
	public static System.Reflection.MethodBase[] method_quit() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_quit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null),
		};
	}
	public static System.Reflection.MethodBase[] method_play_initial_file() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_play_initial_file", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null),
		};
	}
	/// <summary>
	/// Like method_quit and method_play_initial_file, this resolves a parameterless instance
	/// method. Invoking it with a RootDesktop target is left to the caller.
	/// </summary>
	public static System.Reflection.MethodBase[] method_raise_app() {
		return new System.Reflection.MethodBase[] {
			typeof(Zalsabex.Client.RootDesktop).GetMethod("method_raise_app", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, new System.Type[] {}, null),
		};
	}


}
