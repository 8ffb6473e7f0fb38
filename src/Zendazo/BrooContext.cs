using System; // don't remove

namespace Zendazo
{
  using System.Linq;
  using System.Reflection;
  using System.Collections.Generic;
  using System.IO;
  using Zendazo.Runtime;

  /// <summary>
  /// A BrooContext contains all state corresponding to the runtime execution of a broo module.
  /// </summary>
  public class BrooContext
  {
    #region fields

    private readonly BrooxLoader _loader;
    private readonly BrooxDirectory _dir;
    private readonly NotificationDispatcher _notificationdispatcher;
    private bool _releasefailurelogged;
    private readonly Binding _binding;
    private readonly GlobalScope _globalscope;
    private readonly Dictionary<System.Type, ICustomValue> _customvals = new Dictionary<System.Type, ICustomValue>();
    private readonly System.Collections.Generic.IEnumerable<string> _asmpaths;
    private readonly BrooContext _parent;
    private readonly Dictionary<string, object> _dependencies = new Dictionary<string, object>();

    #endregion

    #region ctor

    /// <param name="brooxBytes"> Contents of a broox file</param>
    /// <param name="bindingassembly">The assembly containing Broo modules</param>
    public BrooContext(
      byte[] brooxBytes,
      IEnumerable<string> asmpaths,
      Assembly bindingassembly
    )
    {
      {
        // The order matters: the loader must exist before its Directory is read, and GlobalScope
        // must come last because its constructor reads Directory and passes this context to
        // JsonLibrary.
        PT.Start("create broox loader");
        _asmpaths = asmpaths;
        _loader = new BrooxLoader(brooxBytes, asmpaths);
        PT.End();

        PT.Start("load directory");
        _dir = _loader.Directory;
        PT.End();

        PT.Start("misc inits");
        _binding = new Binding(this, bindingassembly);
        _notificationdispatcher = new NotificationDispatcher(this);
        _parkedequations = new List<Equation>();
        PT.End();
        PT.Start("create global scope");
        // Throws if the broox lacks _global.scope or _global.code.
        _globalscope = new GlobalScope(this);
        PT.End();
      }
    }

    /// <summary>
    /// Creates a child broo context, i.e. a broo context with the globals of the parent, but
    /// an own local scope. This new broo context will have access to all symbols and values of its parent 
    /// but will not have access to any locals of the parent.
    /// </summary>
    /// <param name="brooxBytes">The blob of the broox file with the new locals.</param>
    public BrooContext(BrooContext parent, byte[] brooxBytes)
    {
      // A child shares the binding, the dispatcher, the parked-equation list and the custom-value
      // cache with its parent as the same instances. ReleaseUnobservedEquations on either context
      // therefore processes both contexts' parked equations. Dependencies and the release-failure
      // log flag are per context.
      this._parent = parent;
      this._loader = new BrooxLoader(brooxBytes, parent._asmpaths);
      this._dir = this._loader.Directory;
      this._binding = parent._binding;
      this._notificationdispatcher = parent._notificationdispatcher;
      this._parkedequations = parent._parkedequations;
      this._customvals = parent._customvals;
      this._asmpaths = parent._asmpaths;
      // The child's global scope is built over the parent's global scope, which gives it access to
      // the parent's globals.
      this._globalscope = new GlobalScope(this, parent._globalscope);
    }

    public BrooContext CreateChildContext(byte[] brooxBytes)
    {
      return new BrooContext(this, brooxBytes);
    }

    public void InjectDependency(string name, object val)
    {
      // Dictionary.Add throws ArgumentException on a duplicate name within one context. A child
      // may still inject a name its parent already has, and the child's value wins on lookup.
      this._dependencies.Add(name, val);
    }

    internal object GetDependency(string name)
    {
      object retval;
      if (this._dependencies.TryGetValue(name, out retval))
        return retval;

      // Walks up the parent chain, so the nearest context wins. Returns null when no context has
      // the name, which cannot be told apart from an injected null.
      if (this._parent != null)
        return this._parent.GetDependency(name);

      return null;
    }

    #endregion

    #region props

    /// <summary>
    /// Notifies the specified object that it has been changed. This, in turn triggers a change of all Equations
    /// in the system that reference this object. This has no effect if the object doesn't have a notification
    /// container.
    /// </summary>
    public void NotifyChanged(object o)
    {
      _notificationdispatcher.NotifyChanged(o);
    }

    /// <summary>
    /// Gets an IRunnableScope that can be used to 1) add global symbols (variables) and 2) run the global script.
    /// <example>
    /// <code>
    /// IRunnableScope global = cx.GlobalScope;
    /// global.Set("hello", "world");
    /// global.Run();
    /// </code>
    /// </example>
    /// </summary>
    public IRunnableScope GlobalScope { get { return this._globalscope; } }
    public Binding Binding { get { return this._binding; } }
    internal BrooxLoader Loader { get { return this._loader; } }
    internal BrooxDirectory Directory { get { return this._dir; } }
    internal NotificationDispatcher NotificationDispatcher { get { return this._notificationdispatcher; } }

    #endregion

    private readonly List<Equation> _parkedequations;

    internal void ParkUnobserved(Equation eq) => _parkedequations.Add(eq);

    /// <summary>
    /// Re-initialize Equations that were parked because they had no observers, e.g. expressions
    /// evaluated only for their side effects. Call this after each observation pass.
    /// Equations that have gained observers in the meantime are kept alive.
    /// </summary>
    public void ReleaseUnobservedEquations()
    {
      if (_parkedequations.Count == 0)
        return;

      // Copies the list and clears it before any Unpark or release. Equations parked during this
      // pass land in the fresh list for the next call, and the enumeration never sees the list
      // being modified.
      var parked = _parkedequations.ToArray();
      _parkedequations.Clear();

      foreach (var eq in parked)
        eq.Unpark();

      foreach (var eq in parked)
      {
        // A failing release does not stop the remaining ones. Only the first failure per context
        // instance is logged.
        try { eq.ReleaseIfUnobserved(); }
        catch (System.Exception ex)
        {
          if (!_releasefailurelogged)
          {
            _releasefailurelogged = true;
            Base.Log.WriteError("[broo] releasing an unobserved equation failed; later failures are not logged: " + ex);
          }
        }
      }
    }

    internal ICustomValue GetICustomValue(System.Type t)
    {
      ICustomValue retval;
      if (this._customvals.TryGetValue(t, out retval))
        return retval;

      // Each type is instantiated once and cached. It needs a public parameterless constructor,
      // because GetConstructor returns null otherwise.
      this._customvals[t] = retval = (ICustomValue)t.GetConstructor(System.Type.EmptyTypes).Invoke(Helpers.EmptyObjects);
      return retval;
    }

    /// <summary>
    /// Checks whether the context has the broo object with the specified namespace and key.
    /// If an object is indeed registered, it is instantiated and returned as an object for further use.
    /// </summary>
    public bool TryGetObject(string ns, string key, out object obj)
    {
      BrooxCode code;
      if (this._dir.TryGetCode(ns, key, out code))
      {
        // Each call runs the registered code again in the global scope, so repeated lookups return
        // fresh objects. The label names the entry in script stack traces.
        var interpreter = new Interpreter(this);
        obj = interpreter.Run(this._globalscope.Scope, code, null, "registry " + ns + ":" + key).GetDynamicValue();
        return true;
      }

      obj = null;
      return false;
    }
  }

  class GlobalScope : IRunnableScope, IScope
  {
    private readonly BrooContext _cx;
    private readonly Runtime.Scope _scope;
    private bool _didrun;
    private readonly Runtime.BrooxCode _code;

    /// <param name="cx">Current context</param>
    /// <param name="parent">Will be shared by all GlobalScope objects by default.</param>
    public GlobalScope(BrooContext cx, GlobalScope parent = null)
    {
      this._cx = cx;

      if (!this._cx.Directory.TryGetScope("_global", "scope", out var globalbscope))
        throw new BrooRuntimeException("scope not found: _global.scope");

      if (!this._cx.Directory.TryGetCode("_global", "code", out this._code))
        throw new BrooRuntimeException("code not found: _global.code");

      // Passing true and the parent's scope ties this scope to the parent's globals when one is
      // given.
      this._scope = new Runtime.Scope(_cx, parent == null ? null : parent._scope, globalbscope, true);

      // libraries
      this._scope.Set("str", new Lib.StringLibrary());
      this._scope.Set("math", new Lib.MathLibrary());
      this._scope.Set("convert", new Lib.ConvertLibrary());
      this._scope.Set("util", new Lib.UtilLibrary());
      this._scope.Set("json", new Lib.JsonLibrary(_cx));
    }

    /// <summary>
    /// Run the global script. This may only be called once and the
    /// global script will be run within its own scope and won't touch
    /// global state. Anything that was Set in the global scope can be
    /// used in the global script.
    /// </summary>
    public void Run()
    {
      // The flag is set before running, so a global script that throws still counts as run and
      // cannot be retried.
      if (this._didrun)
        throw new BrooRuntimeException("the global scope may only be run once");
      this._didrun = true;

      var intp = new Interpreter(this._cx);

      intp.Run(this._scope, this._code, ArgList.Empty, "global script");
    }

    internal Scope Scope { get { return this._scope; } }

    public void Set(string s, object value)
    {
      this._scope.Set(s, value);
    }
    public void Set(string s, bool value)
    {
      this._scope.Set(s, value);
    }
    public void Set(string s, int value)
    {
      this._scope.Set(s, value);
    }
    public void Set(string s, double value)
    {
      this._scope.Set(s, value);
    }
    public void Set(string s, string value)
    {
      this._scope.Set(s, value);
    }
    public void Set(string s, Func<object> value)
    {
      this._scope.Set(s, value);
    }
  }
}
