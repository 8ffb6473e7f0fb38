/*
 * Exposes the import models to the Zendazo runtime: the Import coordinator, its FileImportStatus
 * and FileImportProgress objects, and the per-file ImportFile entries. Import's getters hand out
 * the status and progress objects, which the runtime then reads through their own adapters defined
 * here. Method lookups resolve Import's operations by exact signature for later invocation.
 * Setters convert incoming runtime values with binding.CoerceValue before casting and assigning
 * them. Change notification goes through each model's Changed event into the binding's Handler1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Base;
using QuameRio;
using Zendazo.Runtime;
public static class TypeAdapter_Zalsabex_Client_Models_Import {
    /// <summary>
    /// Returns the status object itself, wrapped with MakeDynamic, rather than a copy of its
    /// fields.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_file_import_status(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.Import)obj).FileImportStatus); }
    public static Zendazo.Runtime.Value property_get_file_import_progress(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.Import)obj).FileImportProgress); }
    /// <summary>
    /// The handler must be typed exactly as Action&lt;IList&lt;ImportFile&gt;&gt;. An overload
    /// taking a differently typed delegate would not match.
    /// </summary>
    public static MethodBase[] method_set_duplicates_handler() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Import).GetMethod("SetDuplicatesHandler", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(System.Action<IList<Zalsabex.Client.Models.ImportFile>>) }, null); return methods; }
    /// <summary>
    /// ImportFromFiles takes IList&lt;string&gt;, while ImportFromDirectories below takes the
    /// concrete List&lt;string&gt;. Each lookup succeeds only against its own exact declared type.
    /// </summary>
    public static MethodBase[] method_import_from_files() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Import).GetMethod("ImportFromFiles", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IList<string>), typeof(int), typeof(Zalsabex.Broker.Api.Location), typeof(System.Action<string>) }, null); return methods; }
    /// <summary>
    /// The adapter name is shortened to dirs, but the reflected member name is
    /// ImportFromDirectories.
    /// </summary>
    public static MethodBase[] method_import_from_dirs() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Import).GetMethod("ImportFromDirectories", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(List<string>), typeof(int), typeof(Zalsabex.Broker.Api.Location), typeof(System.Action<string>) }, null); return methods; }
    /// <summary>
    /// Takes the ImportFile list together with a Location. There is no int or callback parameter
    /// here, unlike the two import lookups above.
    /// </summary>
    public static MethodBase[] method_import_duplicates() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.Import).GetMethod("ImportDuplicates", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(IList<Zalsabex.Client.Models.ImportFile>), typeof(Zalsabex.Broker.Api.Location) }, null); return methods; }
    /// <summary>
    /// Binds Handler1 on the binding as an Action&lt;Import&gt;. unsubscribe removes it only when
    /// given the same binding.
    /// </summary>
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.Import)obj).Changed += (System.Action<Zalsabex.Client.Models.Import>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.Import>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.Import)obj).Changed -= (System.Action<Zalsabex.Client.Models.Import>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.Import>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
public static class TypeAdapter_Zalsabex_Client_Models_FileImportStatus {
    /// <summary>
    /// The lookup asks FileImportStatus for a parameterless instance member literally named
    /// method_clear_imported.
    /// </summary>
    public static MethodBase[] method_clear_imported() { MethodBase[] methods = new MethodBase[1]; methods[0] = typeof(Zalsabex.Client.Models.FileImportStatus).GetMethod("method_clear_imported", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null); return methods; }
    public static void subscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.FileImportStatus)obj).Changed += (System.Action<Zalsabex.Client.Models.FileImportStatus>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.FileImportStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
    public static void unsubscribe(Zendazo.Runtime.Binding binding, object obj) { ((Zalsabex.Client.Models.FileImportStatus)obj).Changed -= (System.Action<Zalsabex.Client.Models.FileImportStatus>)System.Delegate.CreateDelegate(typeof(System.Action<Zalsabex.Client.Models.FileImportStatus>), binding, typeof(Zendazo.Runtime.Binding).GetMethod("Handler1", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(object) }, null)); }
}
public static class TypeAdapter_Zalsabex_Client_Models_FileImportProgress {
    /// <summary>
    /// Percent is not read from the object directly. Instead, the progress object is passed to the
    /// static helper brooexposure_FileImportProgress.property_get_percent, and the helper's result
    /// is wrapped.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_percent(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(Zalsabex.Client.Models.brooexposure_FileImportProgress.property_get_percent((Zalsabex.Client.Models.FileImportProgress)obj)); }
    public static Zendazo.Runtime.Value property_get_total(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.FileImportProgress)obj).Total); }
    public static Zendazo.Runtime.Value property_get_status(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.FileImportProgress)obj).Status); }
    public static Zendazo.Runtime.Value property_get_in_progress(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.FileImportProgress)obj).InProgress); }
    public static Zendazo.Runtime.Value property_get_file_name(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.FileImportProgress)obj).FileName); }
    public static Zendazo.Runtime.Value property_get_completed(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.FileImportProgress)obj).Completed); }
    /// <summary>
    /// CoerceValue converts the runtime value toward int, and the (int) unboxing cast then requires
    /// a boxed int. Any other result throws InvalidCastException before Total is assigned.
    /// </summary>
    public static void property_set_total(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.FileImportProgress)obj).Total = (int)binding.CoerceValue(value, typeof(int)); }
    /// <summary>
    /// A reference cast to string lets a null result through as null. A non-string result throws.
    /// </summary>
    public static void property_set_status(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.FileImportProgress)obj).Status = (string)binding.CoerceValue(value, typeof(string)); }
    /// <summary>
    /// The unboxing cast fails on a null result, so a null value cannot be assigned to InProgress.
    /// </summary>
    public static void property_set_in_progress(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.FileImportProgress)obj).InProgress = (bool)binding.CoerceValue(value, typeof(bool)); }
    public static void property_set_file_name(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.FileImportProgress)obj).FileName = (string)binding.CoerceValue(value, typeof(string)); }
    public static void property_set_completed(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.FileImportProgress)obj).Completed = (int)binding.CoerceValue(value, typeof(int)); }
}
public static class TypeAdapter_Zalsabex_Client_Models_ImportFile {
    /// <summary>
    /// The runtime property named track reads the ImportFile's DuplicateOf member.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_track(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ImportFile)obj).DuplicateOf); }
    public static Zendazo.Runtime.Value property_get_path(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ImportFile)obj).Path); }
    public static Zendazo.Runtime.Value property_get_ignore_duplicate(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ImportFile)obj).IgnoreDuplicate); }
    /// <summary>
    /// Path and FileName only have getters here; IgnoreDuplicate and DuplicateOf can be both read
    /// and written.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_file_name(Zendazo.Runtime.Binding binding, object obj) { return binding.MakeDynamic(((Zalsabex.Client.Models.ImportFile)obj).FileName); }
    /// <summary>
    /// Writing track assigns DuplicateOf, after coercing the value to TrackLite.
    /// </summary>
    public static void property_set_track(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.ImportFile)obj).DuplicateOf = (Zalsabex.Broker.Api.TrackLite)binding.CoerceValue(value, typeof(Zalsabex.Broker.Api.TrackLite)); }
    /// <summary>
    /// The runtime can set this flag on each ImportFile entry.
    /// </summary>
    public static void property_set_ignore_duplicate(Zendazo.Runtime.Binding binding, object obj, Zendazo.Runtime.Value value) { ((Zalsabex.Client.Models.ImportFile)obj).IgnoreDuplicate = (bool)binding.CoerceValue(value, typeof(bool)); }
}
