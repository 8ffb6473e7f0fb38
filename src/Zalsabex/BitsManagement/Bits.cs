using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;

using Base;

namespace Zalsabex.BitsManagement {

public static class Bits
{
 // A bit whose command-line pin the build has refused to honour, remembered so the pin it declined is neither honoured nor quietly dropped.
 static readonly System.Collections.Generic.HashSet<string> _commandline_refused = new System.Collections.Generic.HashSet<string>(System.StringComparer.Ordinal);

 // What a refused pin does: refuse to start rather than to start something else. Replaceable so the reaction to it is testable without ending the process that produces it.
 internal static System.Action<string> ExitForRefusedPin = message => {
  // Each write is guarded separately, so a console or log that throws cannot stop the exit from
  // happening.
  try { System.Console.Error.WriteLine(message); } catch {}
  try { Base.Log.WriteError(message); } catch {}
  System.Environment.Exit(2);
 };

 // Whether a refused pin is enforced. A test seam lets both outcomes be exercised from one build.
 const bool RefusalsApplyByDefault = true;
 static bool _refusals_apply = RefusalsApplyByDefault;
 internal static void SetRefusalsApplyForTests(bool apply) { lock (_lock) _refusals_apply = apply; }

 // Refuse the command-line pin a build will not honour, and do so in one place whose outcome never depends on which read asked. The refused pin is forgotten and the bit recomputes, so the default rule or a fetched cloud value is what reads.
 public static void RefuseCommandLine(System.Collections.Generic.IEnumerable<string> paths) {
  if(paths == null) throw new System.ArgumentNullException(nameof(paths));
  System.Collections.Generic.List<string> changed; string refused = null;
  lock(_lock) {
   foreach(var path in paths) {
    if(string.IsNullOrEmpty(path)) continue;
    if(!_commandline_refused.Add(path)) continue;  // already refused; nothing further to do
    // When refusals are switched off the pin is left in place, but the name is still recorded as
    // refused, so switching them back on finds it.
    bool was_pinned = _refusals_apply && _commandline_keys.Remove(path);
    if(!was_pinned) continue;
    _commandline_values.Remove(path);
    // With the pin gone, the bit falls back to an override, a fetched value, or its declared
    // default, in that order.
    _ApplyLocked(path);
    refused = path;
   }
   changed = _PublishLocked();
  }
  _Notify(changed);
  // Called only after the lock is released and subscribers have been told, so the exit handler
  // never runs under the engine lock. When several pins were removed, only the last one is named.
  if(refused != null) _RejectPin(refused);  // a pin was named, so this build cannot honour it: refuse to start, asked in one place whichever path was the first to meet it
 }

 // Whether a bit's command-line pin is to be disregarded.
 static bool _IsCommandLineRefused(string bitname) { lock(_lock) return _refusals_apply && _commandline_refused.Contains(bitname); }

 // A release refuses to start with the pin named, rather than run configured a way the code never agreed to. The exit is the policy, so it is behind a seam that a test replaces by throwing instead.
 static void _RejectPin(string bitname) =>
  ExitForRefusedPin("-bit:" + bitname + " cannot be set from the command line in a release build. Remove it, or run a debug build.");

 static readonly Dictionary<string,object> _resolved=new Dictionary<string,object>(System.StringComparer.Ordinal);
 static volatile BitsSnapshot _current=BitsSnapshot.Empty;
 static System.Collections.Generic.List<string> _pending=null;
 static readonly ConcurrentDictionary<string,Bit> _handles=new ConcurrentDictionary<string,Bit>(System.StringComparer.Ordinal);
 public static readonly System.TimeSpan DefaultFetchDeadline = System.TimeSpan.FromMinutes(5);
 // Time allowed for one fetch; a fetch that has not finished by then is abandoned and the previous values keep serving. Internal so a test can shorten it.
 internal static void SetFetchDeadlineForTests(System.TimeSpan deadline) => _fetch_deadline = deadline;
 static System.TimeSpan _fetch_deadline = DefaultFetchDeadline;
 static readonly Dictionary<string,object> _commandline_values=new Dictionary<string,object>(System.StringComparer.Ordinal);
 static HashSet<string> _requestbits=new HashSet<string>();
 static JDictionary _myinfo=new JDictionary();
 static object _lock=new object();
 static HashSet<string> _commandline_keys=new HashSet<string>();
 static Dictionary<string,object> _overrides=new Dictionary<string,object>();
 static Dictionary<string,object> _cloud=new Dictionary<string,object>();
 static HashSet<string> _declared=new HashSet<string>();
 static System.Collections.Generic.IReadOnlyDictionary<string,string> _commandline;
 public const string CloudCacheKey="cloud";
 public const string OverridesKey="overrides";
 // The overrides are stored inside an object that carries their format: the bare map is what an earlier build wrote, so the version travels around it rather than becoming a key beside the overrides.
 internal const string OverridesVersionKey="version";
 internal const string OverridesEntriesKey="overrides";
 internal const int OverridesVersion=1;
 static IBitStore _store;
 static IBitFetch _fetch;
 static IBitDispatcher _dispatcher;
 static bool __trace=false;
 static HashSet<string> _loggable_identity_keys=new HashSet<string>{"os","platform","machineversion","branch","appmodifier","appname"};

 static bool _wired;
 static int _warned_unwired;
 static bool _has_fetched;
 static bool _update_again;

 // The overrides in this process were read from a file a later build wrote. They are consumed in full, but this build must not write them back, or the file it read from is the thing it would change, and a downgrade would find the format it understands gone.
 static bool _stored_overrides_kept;

 // The update in flight, shared by every caller.
 static System.Threading.Tasks.Task<bool> _inprogress_update_task;
 // Distinguishes updates that start after ResetForTests.
 static int _epoch;

 // Declarations are published first, then the process is wired from the provider its entry assembly declares.
 static Bits() {
  try { _PublishDeclarations(); }
  catch(System.Exception e) { try { Log.WriteWarning("[bits] declarations not registered before wiring: {0}", e.Message); } catch {} }
  try {
   var provider=_ResolveProvider(); if(provider==null) return;
   var ports=provider.CreatePorts(); if(ports==null) return;
   Configure(ports.Store, ports.Fetch, ports.Dispatcher, ports.CommandLine, ports.Trace, ports.PollIntervalMs);
  } catch(System.Exception e) {
   try { Log.WriteWarning("[bits] wiring failed, continuing on declared defaults: {0}", e.Message); } catch {}
  }
 }

 // Runs the module initializers of the assemblies that declare bits, so their declarations exist before the first read.
 static void _PublishDeclarations() {
  var entry=Assembly.GetEntryAssembly();
  foreach(var type in DeclarationSourcesAmong(entry!=null ? new[]{entry} : System.AppDomain.CurrentDomain.GetAssemblies()))
   System.Runtime.CompilerServices.RuntimeHelpers.RunModuleConstructor(type.Module.ModuleHandle);
 }

 // One model type per module, taken from the assemblies' declaration-source attributes.
 internal static System.Collections.Generic.List<System.Type> DeclarationSourcesAmong(System.Collections.Generic.IEnumerable<Assembly> assemblies) {
  var sources=new System.Collections.Generic.List<System.Type>();
  var modules=new HashSet<Module>();
  foreach(var assembly in assemblies) {
   if(assembly.IsDynamic) continue;
   System.Attribute[] declared;
   try { declared=System.Attribute.GetCustomAttributes(assembly, typeof(BitsDeclarationSourceAttribute)); } catch { continue; }
   foreach(var attribute in declared) {
    var model=((BitsDeclarationSourceAttribute)attribute).ModelType;
    if(model!=null && modules.Add(model.Module)) sources.Add(model);
   }
  }
  return sources;
 }

 static IBitsWiringProvider _ResolveProvider() {
  var declaration=_FindDeclaration();
  if(declaration?.ProviderType==null) return null;
  return System.Activator.CreateInstance(declaration.ProviderType) as IBitsWiringProvider;
 }

 static BitsWiringAttribute _FindDeclaration() {
  var entry=Assembly.GetEntryAssembly();
  if(entry!=null) return (BitsWiringAttribute)System.Attribute.GetCustomAttribute(entry, typeof(BitsWiringAttribute));
  return FindDeclarationAmong(System.AppDomain.CurrentDomain.GetAssemblies());
 }

 // Without an entry assembly, the declaration of the assembly whose name sorts first wins, so the choice does not depend on load order.
 internal static BitsWiringAttribute FindDeclarationAmong(System.Collections.Generic.IEnumerable<Assembly> assemblies) {
  BitsWiringAttribute chosen=null; string chosen_name=null; int others=0;
  foreach(var assembly in assemblies) {
   if(assembly.IsDynamic) continue;
   BitsWiringAttribute found;
   try { found=(BitsWiringAttribute)System.Attribute.GetCustomAttribute(assembly, typeof(BitsWiringAttribute)); } catch { continue; }
   if(found?.ProviderType==null) continue;
   var name=assembly.FullName ?? "";
   // The ordinal comparison makes the choice independent of culture as well as of load order.
   if(chosen==null || string.CompareOrdinal(name, chosen_name)<0) {
    if(chosen!=null) others++;
    chosen=found; chosen_name=name;
   } else others++;
  }
  if(others>0) {
   try { Log.WriteWarning("[bits] {0} loaded assemblies declare a wiring provider and this host has no entry assembly; using {1}", others+1, chosen_name); } catch {}
  }
  return chosen;
 }

 internal static void Configure( IBitStore store=null, IBitFetch fetch=null, IBitDispatcher dispatcher=null,
  System.Collections.Generic.IReadOnlyDictionary<string,string> commandline=null, bool trace=false,
  int? pollIntervalMs = null) {
  lock(_lock) {
   _store = store;
   _fetch = fetch;
   _dispatcher = dispatcher;
   _commandline = commandline;
   __trace = trace;
   _wired = true;
  }
  _LoadOverrides();
  _LoadCache();
  _InjectCommandLineOverrides();
  if(pollIntervalMs.HasValue) _StartPollTimer(pollIntervalMs.Value);
 }

 // The last response, if there was one, so the first read after a restart gets that value rather than the default.
 static void _LoadCache() {
  try {
   var text = _store?.Read(CloudCacheKey); if(text==null) return;
   var nv = (JDictionary)JSON.JsonDecode(text);
   System.Collections.Generic.List<string> changed;
   lock(_lock) {
    // Cached keys are cast to strings. A cache whose keys cannot be cast is dropped by the
    // surrounding catch, leaving whatever was applied before the failure.
    foreach(System.Collections.Generic.KeyValuePair<object,object> kv in nv) { _cloud[(string)kv.Key]=kv.Value; _ApplyLocked((string)kv.Key); }
    changed=_PublishLocked();
   }
   _Notify(changed);
  } catch {}
 }

 // The stored overrides. A file that cannot be read starts with none: a bit falls back to the cloud value exactly as it did before the store was written.
 // The outcome is reported as a count and a list of names, never a value: an override carries whatever its author typed and may carry secrets.
 static void _LoadOverrides() {
  string text;
  try { text = _store?.Read(OverridesKey); }
  // The store has refused to read rather than found the file absent. Remember that, or the next override overwrites a file that was never read.
  catch(System.Exception e) { Log.WriteWarning("[bits] could not read the stored overrides ({0}); starting with none, and they are not written over", e.Message); lock(_lock) _stored_overrides_kept=true; return; }
  if(text==null) return;
  if(!(JSON.JsonDecode(text) is JDictionary loaded)) { Log.WriteWarning("[bits] the stored overrides are unreadable; starting with none"); return; }
  // The object carries its own format. A bare map -- what a build before the object wrote -- is read whole.
  var file=loaded; bool from_newer_build=false;
  if(loaded.TryGetValue(OverridesVersionKey, out var file_version)) {
   // Decoded JSON numbers are doubles, so 1 and 1.0 both match the known version. Any other value,
   // such as 2, 1.5 or the string "1", is treated as written by a newer build.
   from_newer_build = !(file_version is double v && v == System.Math.Floor(v) && v == OverridesVersion);
   // A versioned object with no usable entries map loads no overrides, but its version is still
   // honoured.
   if(loaded.TryGetValue(OverridesEntriesKey, out var entries) && entries is JDictionary entry_map) file=entry_map; else file=new JDictionary();
  }
  if(from_newer_build) Log.WriteWarning("[bits] the stored overrides have version {0}, and this build knows {1}. They are loaded as far as possible and are not written over", JSON.JsonEncode(file_version, false, false), OverridesVersion);
  System.Collections.Generic.List<string> changed;
  System.Collections.Generic.List<string> names;
  lock(_lock) {
   // A build that downgrades would rewrite what it reads back, replacing entries it never understood with the ones it kept, under the format it knows. What was read is applied in full and kept in memory; what is written back is nothing, so the file a newer build wrote survives the downgrade intact.
   _stored_overrides_kept = from_newer_build;
   foreach(System.Collections.Generic.KeyValuePair<object,object> kv in file) {
    // Keys that are not strings, or are empty, are skipped so they cannot become bit names.
    var key = kv.Key as string; if(string.IsNullOrEmpty(key)) continue;
    _overrides[key]=kv.Value;
    _ApplyLocked(key);
   }
   names = _overrides.Keys.OrderBy(n => n, System.StringComparer.Ordinal).ToList();
   changed=_PublishLocked();
  }
  // The values of an override never appear, for the reason given above.
  if(names.Count>0) Log.WriteInfo("[bits] {0} active override(s): {1}", names.Count, string.Join(", ", names));
  _Notify(changed);
 }

 // The object carries its own format.
 static void _PersistOverridesLocked() {
  var store=_store;
  if(store==null) return;
  // This stays in force until a reset. Overrides set later in this process apply in memory only.
  if(_stored_overrides_kept) return;  // written by a newer build and read whole: writing back would rewrite it in the shape this build knows, discarding whatever it did not
  var entries=new JDictionary();
  foreach(var kv in _overrides) entries[kv.Key]=kv.Value;
  var file=new JDictionary { { OverridesVersionKey, (double)OverridesVersion }, { OverridesEntriesKey, entries } };
  var text=JSON.JsonEncode(file, false, false);
  // An override holding a value no JSON can carry remains in memory for this process.
  if(text==null) { Log.WriteWarning("[bits] could not store the overrides: they cannot be encoded as JSON"); return; }
  // The write is best-effort: an override already applied here works for now, and the file is written again on the next one.
  try { store.Write(OverridesKey, text); }
  catch(System.Exception e) { Log.WriteWarning("[bits] could not store the overrides: {0}", e.Message); }
 }

 static void _StartPollTimer(int intervalMs) {
  Log.WriteWarning($"Bits updating every {intervalMs}ms");
  int updating = 0;
  _dispatcher?.SchedulePeriodic(intervalMs, () => {
   // A tick that arrives while the previous tick's update is still running is skipped, so ticks
   // never queue up behind a slow fetch.
   if(Interlocked.Exchange(ref updating, 1) == 1) return;
   Task.Run(async () => { try { await Update(); } finally { Volatile.Write(ref updating, 0); } });
  });
 }

 static void _WarnIfUnwired() {
  if(_wired) return;
  if(Interlocked.Exchange(ref _warned_unwired,1)!=0) return;
  try { Log.WriteWarning("[bits] nothing wired this process -- every bit will read its declared default. An executable gets its wiring from a referenced provider at compile time; declare [assembly: BitsWiring(typeof(NoBitsWiring))] if that is deliberate."); } catch {}
 }

 // A command-line value that decodes to null: only a literal `null` names no value; anything else is kept as its text.
 internal static object _DecodeCommandLineValue(string raw) {
  if(string.IsNullOrWhiteSpace(raw)) return null;  // no value was named
  var decoded = JSON.JsonDecode(raw);
  if(decoded != null) return decoded;
  // JsonDecode gives null both for the text null and for text it cannot parse. Unparseable text
  // such as abc is therefore kept as the string "abc", not lost.
  return string.Equals(raw.Trim(), "null", System.StringComparison.Ordinal) ? null
   : raw;
 }

 // Only `-bit:Name=value` entries. Sets _commandline_keys so the provenance appears.
 static void _InjectCommandLineOverrides() {
  var cl=_commandline; if(cl==null) return;
  foreach(var kv in cl) {
   if(!kv.Key.StartsWith("bit:", System.StringComparison.Ordinal)) continue;
   var name=kv.Key.Substring(4);
   // Refused before the pin is delivered, so the value never resolves and never reaches a subscriber or a log.
   if(_IsCommandLineRefused(name)) { _RejectPin(name); continue; }
   var value=_DecodeCommandLineValue(kv.Value);
   if(__trace) Log.WriteDebug("BIT {0} {1}/{2}", name, kv.Value?.GetType(), kv.Value);
   if(__trace) Log.WriteDebug("BIT {0} {1}/{2}, before JsonDecode: {3}/{4}", name, value?.GetType(), value, kv.Value?.GetType(), kv.Value);
   System.Collections.Generic.List<string> changed;
   lock(_lock) {
    _commandline_values[name]=value;
    _commandline_keys.Add(name);
    // Sets the resolved value directly because _ApplyLocked deliberately leaves a pinned bit
    // untouched.
    _SetResolvedLocked(name, true, value);
    changed=_PublishLocked();
   }
   _Notify(changed);
  }
 }

 // False when the overrides were read from a file this build must not write over.
 public static bool StoresOverrides { get { lock(_lock) return !_stored_overrides_kept; } }

 public static System.Func<bool> Gate(params string[] bitnames) {
  if(bitnames==null || bitnames.Length==0) return null;
  // With no names, no gate is returned. A single name skips the array and the Any call.
  if(bitnames.Length==1) { var one=Get(bitnames[0]); return () => one.GetBool(false); }
  var many=bitnames.Select(Get).ToArray();
  return () => many.Any(x => x.GetBool(false));
 }

 public static Bit Get(string bitname) {
  _WarnIfUnwired();
  // One handle per name, so subscribers and first reads attach to the same object whichever caller
  // asks.
  return _handles.GetOrAdd(bitname, n => new Bit(n));
 }

 internal static bool TryRead(string bitname, out object value) => _current.TryGet(bitname, out value);

 internal static BitsSnapshot Current => _current;

 // Records a change only when presence or value differs.
 static void _SetResolvedLocked(string name, bool has, object value) {
  bool had=_resolved.TryGetValue(name, out var previous);
  if(has) {
   // Equal values cause no rebuild, so subscribers see only real changes.
   if(had && _ValuesEqual(previous, value)) return;   // unchanged: no rebuild, no subscriber call
   _resolved[name]=value;
  } else {
   if(!had) return;
   _resolved.Remove(name);
  }
  (_pending??=new System.Collections.Generic.List<string>()).Add(name);
 }

 // The next snapshot is built from a copy of the table, so published readers never share a Dictionary that a later change is still writing.
 static System.Collections.Generic.List<string> _PublishLocked() {
  var changed=_pending; _pending=null;
  // A call that changed nothing keeps the same snapshot object and the same version.
  if(changed==null) return null;                       // nothing to rebuild: _current is already correct
  // Each publish gets the next version number, so a reader can compare two snapshots to tell them
  // apart.
  _current=new BitsSnapshot(new Dictionary<string,object>(_resolved, System.StringComparer.Ordinal), _current.Version+1);
  return changed;
 }

 // Outside the lock, because a subscriber may read bits or call us.
 static void _Notify(System.Collections.Generic.List<string> changed) {
  if(changed==null) return;
  foreach(var name in changed)
   if(_handles.TryGetValue(name, out var bit)) bit.OnChanged();
 }

 static bool _ValuesEqual(object a, object b) {
  if(a==b) return true;
  if(a==null || b==null) return false;
  // The type check means an int 400 and a double 400.0 count as different, so switching between
  // them raises a change.
  if(a.GetType()!=b.GetType()) return false;            // 400 and 400.0 are different declarations
  // Maps and lists are compared by their encoded text, so two equal trees built separately count
  // as equal.
  if(a is JDictionary || a is JList) return a.ToString()==b.ToString();   // structural, not reference
  return a.Equals(b);
 }

 public static void SetOverride(string bitname, object value) {
  if(string.IsNullOrEmpty(bitname)) throw new System.ArgumentException("bitname is required", nameof(bitname));
  // The value is kept as it round-trips through JSON, so what a reader receives here is what a restart reads back.
  var text=JSON.JsonEncode(value, false,false);
  // An encoding that succeeds says nothing about a number that text cannot carry, so the value itself is checked too.
  if(text==null || _HasNonFinite(value)) throw new System.ArgumentException(bitname+": the value cannot be stored as JSON", nameof(value));
  // The stored value is the decoded form of its own encoding, which is exactly what the next start
  // reads back from the file.
  value = JSON.JsonDecode(text);
  System.Collections.Generic.List<string> changed;
  lock(_lock) {
   _overrides[bitname]=value;
   // Persisting happens before the value is applied. A failed write is only logged, so the
   // in-memory override still applies.
   _PersistOverridesLocked();   // for the next run of this program, not this one: the value already applied here stands until this one ends
   _ApplyLocked(bitname);
   changed=_PublishLocked();
  }
  _Notify(changed);
 }

 // Whether a value holds a float within it that JSON cannot carry.
 static bool _HasNonFinite(object value) {
  switch(value) {
   case double d: return !double.IsFinite(d);
   case float f: return !float.IsFinite(f);
   case string: return false;
   case JDictionary dict: return dict.Values.Any(_HasNonFinite);
   case System.Collections.IEnumerable list: return list.Cast<object>().Any(_HasNonFinite);
   default: return false;
  }
 }

 public static bool ClearOverride(string bitname) {
  System.Collections.Generic.List<string> changed;
  lock(_lock) {
   if(!_overrides.Remove(bitname)) return false;
   _PersistOverridesLocked();
   _ApplyLocked(bitname);   // the cloud value, or the default when there is none
   changed=_PublishLocked();
  }
  _Notify(changed);
  return true;
 }

 // Clears every override at or under a dotted prefix.
 public static System.Collections.Generic.List<string> ClearOverridesUnder(string prefix) {
  // A trailing dot is ignored, so "a." behaves like "a". An empty prefix clears every override.
  prefix = prefix.TrimEnd('.');
  var cleared=new System.Collections.Generic.List<string>();
  System.Collections.Generic.List<string> changed;
  lock(_lock) {
   foreach(var name in _overrides.Keys.ToArray())
    if(prefix.Length==0 || name==prefix || name.StartsWith(prefix+".", System.StringComparison.Ordinal)) cleared.Add(name);
   foreach(var name in cleared) { _overrides.Remove(name); _ApplyLocked(name); }
   // The file is rewritten only when something was actually removed.
   if(cleared.Count>0) _PersistOverridesLocked();
   changed=_PublishLocked();
  }
  _Notify(changed);
  return cleared;
 }

 // Names only so callers can count or list them; values are not exposed.
 public static System.Collections.Generic.List<string> OverriddenNames() { lock(_lock) return _overrides.Keys.ToList(); }

 public static int DeclaredOverrideCount() { lock(_lock) return _overrides.Keys.Count(_declared.Contains); }

 // Every layer a bit has, highest first. The winner a reader uses is the first element; those beneath it are the values it replaced.
 public static System.Collections.Generic.IReadOnlyList<System.Collections.Generic.KeyValuePair<BitProvenance,object>> LayersOf(string bitname) {
  lock(_lock) return _LayersLocked(bitname, firstOnly:false);
 }

 public static BitProvenance ProvenanceOf(string bitname) {
  lock(_lock) { var layers=_LayersLocked(bitname, firstOnly:true); return layers.Count==0 ? BitProvenance.Default : layers[0].Key; }
 }

 static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BitProvenance,object>> _LayersLocked(string bitname, bool firstOnly) {
  var layers=new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<BitProvenance,object>>(3);
  if(_commandline_keys.Contains(bitname)) {
   layers.Add(new System.Collections.Generic.KeyValuePair<BitProvenance,object>(BitProvenance.CommandLine, _commandline_values.TryGetValue(bitname, out var cv) ? cv : null));
   if(firstOnly) return layers;
  }
  if(_overrides.TryGetValue(bitname, out var ov)) {
   layers.Add(new System.Collections.Generic.KeyValuePair<BitProvenance,object>(BitProvenance.Override, ov));
   if(firstOnly) return layers;
  }
  if(_cloud.TryGetValue(bitname, out var cloud)) layers.Add(new System.Collections.Generic.KeyValuePair<BitProvenance,object>(BitProvenance.Cloud, cloud));
  return layers;
 }

 // The layer a bit is currently read from: a pin beats an override beats a delivered value beats the declaration.
 static void _ApplyLocked(string bitname) {
  var winner=_LayersLocked(bitname, firstOnly:true);
  // Removing the resolved entry lets a reader fall back to the declared rule.
  if(winner.Count==0) { _SetResolvedLocked(bitname, false, null); return; }   // nothing overriding it: back to the declared rule
  // Overrides and fetched values are still recorded beneath a pin, but the pinned value keeps
  // resolving.
  if(winner[0].Key==BitProvenance.CommandLine) return;                         // delivered values do not replace a pin
  _SetResolvedLocked(bitname, true, winner[0].Value);
 }

 // Bits whose value a started process keeps from its first read, so a change to them takes effect on the next start. Additive: an empty call changes nothing.
 static volatile HashSet<string> _restart_required = new HashSet<string>(System.StringComparer.Ordinal);

 public static void RequireRestart(System.Collections.Generic.IEnumerable<string> paths) {
  if(paths==null) throw new System.ArgumentNullException(nameof(paths));
  lock(_lock) {
   // Copy-on-write: readers such as RestartPending read the volatile field without the lock, so a
   // set that has been published is never modified.
   var next=new HashSet<string>(_restart_required, System.StringComparer.Ordinal);
   foreach(var path in paths) if(!string.IsNullOrEmpty(path)) next.Add(path);
   _restart_required=next;
  }
 }

 // True exactly when a bit has been read at all, and what is read now differs from that first read in presence or value.
 public static bool RestartPending(string bitname) {
  if(!_restart_required.Contains(bitname)) return false;
  // A bit that has never been read cannot be pending a restart.
  if(!(_handles.TryGetValue(bitname, out var bit) && bit.FirstRead is { } first)) return false;
  bool now=_current.TryGet(bitname, out var v);
  // A change in presence counts too. For example, a first read with no value followed by a
  // delivered value is pending.
  return first.Has!=now || (now && !_ValuesEqual(first.Value, v));
 }

 // For refresh scheduler tests.
 internal static void SetRetryFloorsForTests(params System.TimeSpan[] floors) { lock(_lock) _retry_floors=floors; }

 public const string RevisionHeader="X-Zalsabex-Bits-Rev";

 // Parses `name=number` pairs, with or without a `/spread`.
 internal static System.Collections.Generic.List<Revision> ParseRevisions(string header) {
  var seen=new System.Collections.Generic.List<Revision>();
  if(string.IsNullOrEmpty(header)) return seen;
  foreach(var part in header.Split(',')) {
   var bit=part.Trim();
   // The last '=' separates name from number, so a name may itself contain '='. For example,
   // "a.b=7/30" gives prefix a.b, number 7 and a spread of 30 seconds.
   int eq=bit.LastIndexOf('=');
   if(eq<=0) continue;                         // missing name, or no equals sign
   var v=bit.Substring(eq+1);
   int slash=v.IndexOf('/');
   var number=slash<0 ? v : v.Substring(0, slash);
   // NumberStyles.None rejects signs, whitespace and separators. A malformed entry is skipped on
   // its own; the others in the header are still used.
   if(!long.TryParse(number, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out long n)) continue;
   int spread=0;
   if(slash>=0 && !int.TryParse(v.Substring(slash+1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out spread)) continue;
   // The spread is capped at one day, so a header cannot push a refresh further out than that.
   seen.Add(new Revision(bit.Substring(0, eq), n, System.Math.Min(spread, MaxSpreadSeconds)));
  }
  return seen;
 }

 const int MaxSpreadSeconds = 24*60*60;

 internal readonly struct Revision {
  public Revision(string prefix, long number, int spreadSeconds) { Prefix=prefix; Number=number; SpreadSeconds=spreadSeconds; }
  public string Prefix { get; }
  public long Number { get; }
  public int SpreadSeconds { get; }
 }

 // Highest revision fetched per prefix; 0 when none has been.
 static readonly Dictionary<string,long> _fetched_revisions=new Dictionary<string,long>(System.StringComparer.Ordinal);
 // Highest revision seen per prefix.
 static readonly Dictionary<string,Revision> _seen_revisions=new Dictionary<string,Revision>(System.StringComparer.Ordinal);
 // The monotonic clock.
 static readonly Stopwatch _clock=Stopwatch.StartNew();
 // Earliest time each prefix wants a fetch; the spread limits the immediate thundering herd.
 static readonly Dictionary<string,System.TimeSpan> _seen_due=new Dictionary<string,System.TimeSpan>(System.StringComparer.Ordinal);
 // When the next change is due, and which scheduled-refresh task intends to run at that time. A scheduled refresh acts only if that record still names it; any joined update clears the record, so many tasks may be spawned but at most one update starts.
 static System.TimeSpan _refresh_due=System.TimeSpan.MaxValue;
 static int _refresh_generation;
 static readonly System.Random _jitter=new System.Random();
 // The minimum wait after each consecutive failure.
 static System.Collections.Generic.IReadOnlyList<System.TimeSpan> _retry_floors=BitsRefresher.RetryDelays;
 // Consecutive failed updates; a failure leaves it in force, which is what makes repetition back off.
 static int _failed_updates;

 static System.Action<System.Threading.Tasks.Task<bool>> _scheduled_refresh_started_for_tests;

 // Reads a revision header and schedules a refresh for the requested prefixes that moved on.
 public static void ObserveRevision(string header) {
  var seen=ParseRevisions(header);
  if(seen.Count==0) return;
  lock(_lock) {
   foreach(var bit in seen) {
    // Only a strictly higher number moves a prefix on. A repeated or older revision keeps its
    // earlier due time, so repeated headers do not re-randomise it.
    if(!_seen_revisions.TryGetValue(bit.Prefix, out var known) || bit.Number>known.Number) {
     _seen_revisions[bit.Prefix]=bit;
     // The due time falls randomly between now and now plus the spread, so clients that see the
     // same header do not all fetch at once.
     _seen_due[bit.Prefix]=_clock.Elapsed+System.TimeSpan.FromSeconds(_jitter.NextDouble()*bit.SpreadSeconds);
    }
   }
   _ScheduleIfStaleLocked();
  }
 }

 static void _ScheduleIfStaleLocked() {
  System.TimeSpan? due=null;
  foreach(var bit in _seen_revisions.Values) {
   // Only prefixes this process requests, or that overlap a request, can trigger a fetch.
   if(!_IsRequestedLocked(bit.Prefix)) continue;          // never asked for: nothing to stay ready for
   _fetched_revisions.TryGetValue(bit.Prefix, out long fetched);
   // A prefix with no fetched record counts as 0, so any positive revision is stale.
   if(bit.Number<=fetched) continue;                      // already fetched
   var d=_seen_due[bit.Prefix];
   if(due==null || d<due.Value) due=d;
  }
  // No due time, or not earlier than the refresh already scheduled: step aside.
  if(due==null || due.Value>=_refresh_due) return;
  // At most one. The earlier task finds a changed generation and goes no further.
  _refresh_due=due.Value;
  // Bumping the generation turns any earlier armed task into a no-op when it fires.
  var generation=++_refresh_generation;
  var wait=due.Value-_clock.Elapsed;
  // The wait is clamped to zero because a due time may already have passed, and Task.Delay rejects
  // negative spans.
  Task.Delay(wait>System.TimeSpan.Zero ? wait : System.TimeSpan.Zero)
   .ContinueWith(_ => _RunScheduledRefresh(generation), System.Threading.Tasks.TaskScheduler.Default);
 }

 // For timer-join tests: the earliest due time still eligible.
 internal static System.TimeSpan RefreshDueForTests() { lock(_lock) return _refresh_due; }

 internal static System.TimeSpan NowForTests() { return _clock.Elapsed; }

 // For timer-join tests: disarm a scheduled refresh.
 internal static void CancelScheduledRefreshForTests() { lock(_lock) _CancelScheduledRefreshLocked(); }
 static void _CancelScheduledRefreshLocked() { _refresh_generation++; _refresh_due=System.TimeSpan.MaxValue; }

 // Exposes the task the scheduled-refresh path joined or started.
 internal static void OnScheduledRefreshStartedForTests(System.Action<System.Threading.Tasks.Task<bool>> action) {
  lock(_lock) _scheduled_refresh_started_for_tests = action;
 }

 // For timer lock-order tests. This is not a suitable user protocol: production callers must never await while Monitor.IsEntered(_lock) is true.
 internal static bool HoldsEngineLockForTests() => System.Threading.Monitor.IsEntered(_lock);

 static void _RunScheduledRefresh(int generation) {
  lock(_lock) {
   if(generation!=_refresh_generation) return;     // cancelled, or replaced by a nearer one
   _refresh_due=System.TimeSpan.MaxValue;          // consumed; the update this starts schedules the next
   // Joining inside the lock means a refresh that finds an update already running shares it and
   // does not start a second one.
   var refresh=_JoinOrStartUpdate(fresh:false);
   var hook=_scheduled_refresh_started_for_tests;
   if(hook!=null) hook(refresh);
  }
 }

 // Back each prefix a failed update tried off: its next due time is no earlier than that failure's floor, so repetition backs off however quickly the reads come.
 static void _PostponeTriedLocked(System.Collections.Generic.Dictionary<string,long> tried, int failures_before) {
  _CancelScheduledRefreshLocked();
  // The index is clamped to the last floor. For example, with three floors and five earlier
  // failures, the third floor applies.
  var floor=_retry_floors[System.Math.Min(failures_before, _retry_floors.Count-1)];
  var now=_clock.Elapsed;
  foreach(var bit in _seen_revisions.Values) {
   _fetched_revisions.TryGetValue(bit.Prefix, out long fetched);
   // A revision that moved on while this update was running is left alone: the next update answers it.
   if(bit.Number<=fetched || !tried.TryGetValue(bit.Prefix, out long tried_at) || bit.Number>tried_at) continue;
   var offset=System.TimeSpan.FromSeconds(_jitter.NextDouble()*bit.SpreadSeconds);
   // The later of the random offset and the floor is used. For example, a 10 s offset against a 60
   // s floor waits 60 s.
   _seen_due[bit.Prefix]=now+(offset>floor ? offset : floor);
  }
 }

 static bool _IsRequestedLocked(string prefix) => _Covers(_requestbits, prefix);

 // Whether a request covers a prefix, in either direction.
 static bool _Covers(System.Collections.Generic.IEnumerable<string> requestbits, string prefix) {
  foreach(var req in requestbits) {
   // For example, a request for "a.b.c" covers a revision on prefix "a.b".
   if(req.StartsWith(prefix, System.StringComparison.Ordinal)) return true;   // we asked for this, or for something under it
   // For example, a request for "a" covers a revision on prefix "a.b". The checks are plain string
   // prefixes with no dot boundary.
   if(prefix.StartsWith(req, System.StringComparison.Ordinal)) return true;   // the service renders a request prefix whole
  }
  return false;
 }

 // Raises the fetched revision of every requested prefix to what the response and the start of the update saw.
 static void _RecordFetchedLocked(string header, System.Collections.Generic.Dictionary<string,long> seen_at_start, string[] requestbits) {
  foreach(var bit in ParseRevisions(header))
   if(_Covers(requestbits, bit.Prefix)) _RaiseFetchedLocked(bit.Prefix, bit.Number);
  // Revisions seen before the fetch started count as fetched too, since the response was requested
  // after they were known.
  foreach(var kv in seen_at_start)
   if(_Covers(requestbits, kv.Key)) _RaiseFetchedLocked(kv.Key, kv.Value);
  // Any armed refresh is dropped; the caller re-arms one only for whatever is still stale.
  _CancelScheduledRefreshLocked();
 }

 static void _RaiseFetchedLocked(string prefix, long number) {
  if(!_fetched_revisions.TryGetValue(prefix, out long fetched) || number>fetched) _fetched_revisions[prefix]=number;
 }

 // Updates only when no response has been cached.
 public static System.Threading.Tasks.Task UpdateIfUncached() {
  string cached;
  // A store that throws is treated as having no cache, so an update runs.
  try { cached = _store?.Read(CloudCacheKey); } catch { cached=null; }
  return cached != null ? Task.CompletedTask : Update();
 }

 public static System.Threading.Tasks.Task Update() => TryUpdate();

 // Join or start one update.
 public static System.Threading.Tasks.Task<bool> TryUpdate() => _JoinOrStartUpdate(fresh:false);

 static System.Threading.Tasks.Task<bool> _JoinOrStartUpdate(bool fresh) {
  lock(_lock) {
   // A fresh request joins the running update but marks it to run again, so new identity data is
   // fetched after the current fetch completes.
   if(_IsUpdatingLocked()) { if(fresh) _update_again=true; return _inprogress_update_task; }
   var epoch=_epoch;
   return _inprogress_update_task=Task.Run(() => _UpdateUntilCurrent(epoch));
  }
 }

 static bool _IsUpdatingLocked() => _inprogress_update_task != null && !_inprogress_update_task.IsCompleted;

 static async Task<bool> _UpdateUntilCurrent(int epoch) {
  while(true) {
   // The flag is cleared at the start of every pass, so only input that arrives during this pass
   // causes another loop.
   lock(_lock) { if(epoch != _epoch) return false; _update_again=false; }
   var tried=new Dictionary<string,long>(System.StringComparer.Ordinal);
   var updated = await _Update(epoch, tried);
   lock(_lock) {
    // After a reset this task returns without touching state, because the reset already cleared
    // it.
    if(epoch != _epoch) return false;
    if(_update_again) continue;                  // new input arrived while fetching: run again
    _inprogress_update_task=null;
    if(updated) _failed_updates=0;
    else _PostponeTriedLocked(tried, _failed_updates++);   // what each prefix had asked for
    // Without a fetch there is nothing to schedule.
    if(_fetch!=null) _ScheduleIfStaleLocked();
    return updated;
   }
  }
 }

 static async Task<bool> _Update(int epoch, Dictionary<string,long> seen_at_start) {
  var sw=new Stopwatch(); sw.Start();
  // The inputs are copied under the lock; the fetch runs without it.
  JDictionary myinfo; string[] requestbits;
  IBitFetch fetch;
  lock(_lock) {
   foreach(var bit in _seen_revisions) seen_at_start[bit.Key]=bit.Value.Number;
   if(__trace) Log.WriteTrace("[bits] querying bits with {0}", DescribeIdentity(_myinfo));
   myinfo=new JDictionary(); foreach(var kv in _myinfo) myinfo[kv.Key]=kv.Value;
   requestbits=_requestbits.ToArray();
   // A fetch captured after a reset would belong to the new configuration, so it is not used here.
   fetch = epoch == _epoch ? _fetch : null;          // the fetch delegate stops being part of this update once a reset has run
  }
  try {
   if(fetch==null) return false;
   var fetching=fetch.FetchWithRevisionsAsync(requestbits, myinfo, CancellationToken.None);
   // The abandoned fetch keeps running, but its result is never applied.
   if(await Task.WhenAny(fetching, Task.Delay(_fetch_deadline))!=fetching) {
    // The fetch also gets a rejection handler, or that rejection is reported as unhandled sometime after the process has moved on.
    _=fetching.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
    Log.WriteWarning("[bits] fetch did not finish in {0}s, abandoning it", (int)_fetch_deadline.TotalSeconds);
    return false;
   }
   var fetch_result=await fetching;
   var next=fetch_result?.Values;
   if(next==null) { Log.WriteWarning("[bits] fetch returned nothing; keeping the previous values"); return false; }
   System.Collections.Generic.List<string> changed;
   lock(_lock) {
    if(epoch != _epoch) return false;                 // nothing to deliver after a reset
    if(__trace) Log.WriteTrace("bits: {0}", next);
    // A failure to cache the response does not stop delivery; only the next start loses it.
    try { _store?.Write(CloudCacheKey, next.ToOneLine()); } catch(System.Exception e) { Log.WriteWarning("[bits] could not cache the response: {0}", e.Message); }
    _RecordFetchedLocked(fetch_result.Revisions, seen_at_start, requestbits);
    _has_fetched=true;
    var before=_cloud.Keys.ToArray();
    // The response replaces the whole cloud layer, so names missing from it lose their fetched
    // value.
    _cloud.Clear(); foreach(var kv in next) _cloud[(string)kv.Key]=kv.Value;
    foreach(var kv in next) _ApplyLocked((string)kv.Key);
    // Names that dropped out of the response are recomputed. Names still covered by a pin or an
    // override are skipped because their winning layer has not changed.
    foreach(var name in before) if(!next.ContainsKey(name) && !_commandline_keys.Contains(name) && !_overrides.ContainsKey(name)) _ApplyLocked(name);
    changed=_PublishLocked();
    Log.WriteTrace("[bits] updated bits, in {0}ms", sw.ElapsedMilliseconds);
    if(__trace) Log.WriteTrace("[bits] received bits {0}", next.ToString());
   }
   // Pins are applied again after each delivery, from the same command line, so a pinned bit still
   // resolves to its pin.
   _InjectCommandLineOverrides();
   _Notify(changed);
   return true;
  } catch(System.Exception e) {
   Log.WriteError("[bits] failed updating bits: {0}", e);
   return false;
  }
 }

 public static bool IsFromCommandLine(string bitname) {
  lock(_lock) return _commandline_keys.Contains(bitname);
 }

 internal static object CaptureContext() => _dispatcher?.Capture();

 // Delivers a change on the subscriber's context, or directly when nothing dispatches.
 internal static void PostToContext(object context, System.Action<Bit> handler, Bit bit) {
  var dispatcher=_dispatcher;
  if(dispatcher==null) { _Safely(handler, bit); return; }
  dispatcher.Post(context, () => _Safely(handler, bit));
 }

 static void _Safely(System.Action<Bit> handler, Bit bit) {
  try { handler(bit); }
  catch(System.Exception e) { Log.WriteError("[bits] subscriber for {0} threw: {1}", bit.Name, e); }
 }

 public static void AddRequestPrefix(string s) {
  lock(_lock) {
   if(!_requestbits.Add(s)) return;
   // Before wiring there is no fetch, so nothing is scheduled; Configure loads state later.
   if(_wired) _ScheduleIfStaleLocked();
  }
 }

 public static bool HasRequestPrefix(string s) {
  lock(_lock) return _requestbits.Contains(s);
 }

 // Paths a model type declares; values still arrive through the fetch.
 public static void RegisterDeclaredPaths(System.Collections.Generic.IEnumerable<string> paths) {
  if(paths==null) throw new System.ArgumentNullException(nameof(paths));
  lock(_lock) foreach(var path in paths) if(!string.IsNullOrEmpty(path)) _declared.Add(path);
 }

 internal static System.Collections.Generic.List<string> RequestPrefixesForTests() { lock(_lock) return _requestbits.ToList(); }

 // A copy, so iterating it is safe while other threads add names.
 public static System.Collections.Generic.List<string> DeclaredPaths() { lock(_lock) return _declared.ToList(); }

 public static bool RemoveRequestPrefix(string s) {
  lock(_lock) return _requestbits.Remove(s);
 }

 // Log-safe by construction.
 public static string DescribeIdentity(JDictionary identity) {
  if(identity==null) return "<<NULL>>";
  var safe=new JDictionary();
  // Any key outside the allow-list keeps its name but has its value replaced, so unknown identity
  // fields never reach a log.
  foreach(var kv in identity) safe[kv.Key]=(kv.Key is string name && _loggable_identity_keys.Contains(name)) ? kv.Value : "<redacted>";
  return safe.ToOneLine();
 }

 public static void SetMyInfo(string key, object val) {
  bool restart;
  lock(_lock) {
   _myinfo.TryGetValue(key, out var old_value);
   if(val==null) _myinfo.Remove(key);
   else _myinfo[key]=val;
   // A changed identity is sent again once a fetch has happened or while one is running.
   restart=(_has_fetched || _IsUpdatingLocked()) && !Equals(old_value?.ToString(), val?.ToString());
  }
  // Called after the lock is released; the returned task is not awaited.
  if(restart) _JoinOrStartUpdate(fresh:true);
 }

 internal static void ResetForTests() {
  lock(_lock) {
   _resolved.Clear(); _pending=null; _current=BitsSnapshot.Empty;
   _commandline_values.Clear(); _overrides.Clear(); _stored_overrides_kept=false; _cloud.Clear(); _declared.Clear();
   _fetched_revisions.Clear();  _seen_revisions.Clear(); _seen_due.Clear();
   _commandline_refused.Clear(); _refusals_apply = RefusalsApplyByDefault;
   _restart_required=new HashSet<string>(System.StringComparer.Ordinal);
   foreach(var handle in _handles.Values) handle.ForgetFirstRead();   // a handle frozen by an earlier test holds nothing of this one's
   _has_fetched=false;    _refresh_due=System.TimeSpan.MaxValue; _retry_floors=BitsRefresher.RetryDelays;    _failed_updates=0; _scheduled_refresh_started_for_tests=null;
   // A scheduled task queued before the reset finds a different generation and does nothing.
   _refresh_generation = _refresh_generation + 1;   // a task queued before this reset must not act after it
   _requestbits.Clear();  _myinfo.Clear();   _commandline_keys.Clear();
   // Bumping the epoch makes any update still in flight discard its result.
   _inprogress_update_task=null;  _epoch++; _update_again=false;  _fetch_deadline=DefaultFetchDeadline;
   _commandline=null; _store=null; _fetch=null; _dispatcher=null; __trace=false;
  }
 }
};
}
