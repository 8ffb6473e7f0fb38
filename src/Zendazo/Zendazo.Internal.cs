namespace Zendazo
{
  /// <summary>
  /// This attribute describes a method's child property. It's used
  /// to declare implicit properties of a Brooscript elements. When
  /// an element is read from BRX code, the Broo.Runtime will instantiate
  /// one of the types that that element maps to and will then read
  /// the child properties of the Brooscript elements using Broo.Runtime
  /// and invoke the implementation.
  ///
  /// Example:
  ///
  ///   public class Foo
  ///   {
  ///     public static void Test(  // static method, because we don't have an instance yet
  ///       [BrooChildProperty("bar")] string barval) {} // map <bar name="123"/> to string barval = "123"
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false)]
  public class BrooChildPropertyAttribute : System.Attribute
  {
    /// <summary>
    /// Kept separately from _default so an explicit default of null can be told apart from having
    /// no default at all.
    /// </summary>
    private object _default;
    private bool _hasdefault;

    public BrooChildPropertyAttribute(string xmlname)
    {
      this.XmlName = xmlname;
    }

    /// <summary>
    /// The name of the child property in xml.
    /// </summary>
    public string XmlName { get; set; }

    public bool Required { get; set; }

    public object DefaultValue
    {
      get
      {
        return _default;
      }
      set
      {
        // Setting DefaultValue marks the default as present even when the value assigned is null.
        _hasdefault = true;
        _default = value;
      }
    }

    public bool HasDefaultValue { get { return _hasdefault; } }

    public System.Type Type { get; set; }
  }

  /// <summary>
  /// This attribute marks any static class as an extension class
  /// and provides the type that it exposes methods for.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false)]
  public class ExtensionAttribute : System.Attribute
  {
    /// <summary>
    /// Create an extension class and specify the type it exposes methods for.
    /// <example>
    /// <code>
    /// [Extension(typeof(int))]
    /// static class IntExtensions
    /// {
    /// }
    /// </code>
    /// </example>
    /// </summary>
    public readonly System.Type ExtendsType;
    public ExtensionAttribute(System.Type extendstype)
    {
      this.ExtendsType = extendstype;
    }

    /// <summary>
    /// Extension methods specified in the base classes of the
    /// target class are also exposed for this type.
    /// </summary>
    public bool ExposeDerivedProperties { get; set; }

    /// <summary>
    /// Expose the static methods of the given type as member methods of the extended type.
    /// </summary>
    public System.Type ExposeStaticsOf { get; set; }
  }

  /// <summary>
  /// This attribute exposes a non-const method on an extended class
  /// with the given name. If no method with the specified name
  /// exists, compilation will fail.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public class ExposeMethodAttribute : System.Attribute
  {
    public readonly string ExposedName;
    public readonly string NativeName;
    /// <summary>
    /// With one name, the exposed name and the native name are the same.
    /// </summary>
    public ExposeMethodAttribute(string name) : this(name, name) { }
    public ExposeMethodAttribute(string exposedname, string nativename)
    {
      this.ExposedName = exposedname;
      this.NativeName = nativename;
    }
  }

  /// <summary>
  /// This attribute exposes a const method on an extended class
  /// with the given name. If no method with the specified name
  /// exists, compilation will fail.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public class ExposeConstMethodAttribute : System.Attribute
  {
    public readonly string ExposedName;
    public readonly string NativeName;
    public ExposeConstMethodAttribute(string name) : this(name, name) { }
    public ExposeConstMethodAttribute(string exposedname, string nativename)
    {
      this.ExposedName = exposedname;
      this.NativeName = nativename;
    }
  }

  /// <summary>
  /// This attribute exposes a property on an extended class
  /// with the given name. If no property with the specified name
  /// exists, compilation will fail.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
  public class ExposePropertyAttribute : System.Attribute
  {
    public readonly string ExposedName;
    public readonly string NativeName;
    public ExposePropertyAttribute(string name) : this(name, name) { }
    public ExposePropertyAttribute(string exposedname, string nativename)
    {
      this.ExposedName = exposedname;
      this.NativeName = nativename;
    }
  }

  [System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false)]
  public class NamedAttribute : System.Attribute
  {
    public NamedAttribute(string name) { this.Name = name; }
    public bool HasDefaultValue { get; private set; }
    public string Name { get; private set; }
    private object _defaultvalue;
    /// <summary>
    /// Same rule as BrooChildPropertyAttribute: assigning DefaultValue, even null, sets
    /// HasDefaultValue.
    /// </summary>
    public object DefaultValue { get { return _defaultvalue; } set { _defaultvalue = value; this.HasDefaultValue = true; } }
  }
}

namespace Zendazo
{
  /// <summary>
  /// Wraps a factory callback. Every Instantiate call invokes the callback again, so each call can
  /// yield a distinct object.
  /// </summary>
  public class Template<T>
  {
    private readonly System.Func<object> _cb_get;

    public Template(System.Func<object> cb_get)
    {
      this._cb_get = cb_get;
    }

    public T Instantiate()
    {
      // Debug.Assert only checks in debug builds; in a release build a null callback fails when it
      // is invoked instead.
      System.Diagnostics.Debug.Assert(_cb_get != null);

      // The result is cast to T, so a callback returning another type throws InvalidCastException
      // here.
      return (T)this._cb_get();
    }
  }
}

namespace Zendazo
{
  public abstract class ScriptObject
  {
    internal Zendazo.Runtime.NotificationContainer _container;
    internal virtual bool IsMutable { get { return true; } }
  }
}

namespace Zendazo
{
  using Zendazo.Runtime;

  public abstract class ITuple : ScriptObject
  {
    protected abstract object[] InternalValues { get; }

    /// <summary>
    /// Returns a new array on each access, with every element passed through Helpers.MakeApiValue.
    /// Writing into the returned array never changes the tuple.
    /// </summary>
    public object[] Values
    {
      get
      {
        object[] retval = InternalValues;
        object[] rc = new object[retval.Length];
        for (int i = 0; i < retval.Length; i++)
          rc[i] = Helpers.MakeApiValue(retval[i]);
        return rc;
      }
    }

    public int Length
    {
      get
      {
        // Reads the raw values without conversion. The generated tuples build a new array on every
        // InternalValues access, so this allocates.
        return InternalValues.Length;
      }
    }

    /// <summary>
    /// Returns an array containing the elements of a tuple. If the object
    /// provided is not a tuple, the function will return an array containing
    /// a single element.
    /// </summary>
    public static object[] GetValues(object o)
    {
      // Null gives an empty array, not a one-element array holding null. For example,
      // GetValues(null) has length 0 and GetValues(5) has length 1.
      if (o == null)
        return System.Array.Empty<object>();

      if (o is ITuple)
        return ((ITuple)o).Values;

      return new object[] { Helpers.MakeApiValue(o) };
    }
  }
}

namespace Zendazo.Runtime
{
  /// <summary>
  /// Marks a property_ member that scripts read and write; its setter signals the change.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Property, AllowMultiple = false)]
  public class ObservableAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Marks the method_ member that returns a copy of its object.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
  public class CopyableAttribute : System.Attribute
  {
  }
}
