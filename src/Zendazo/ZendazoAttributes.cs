namespace Zendazo
{
  /// <summary>
  /// Maps a Brooscript element to the class it marks, e.g. [ZendazoObject("wrappanel")] maps
  /// &lt;wrappanel/&gt; to that class. The binding generator reads these attributes to write the
  /// TypeAdapter_* code; at run time only the automation API reads them back.
  /// </summary>
  public class ZendazoObjectAttribute : System.Attribute
  {
    public ZendazoObjectAttribute() { }

    public ZendazoObjectAttribute(string xmlname)
    {
      this.XmlName = xmlname;
    }

    /// <summary>
    /// The name of the element in xml; null for an object that is only created from code.
    /// </summary>
    public string XmlName { get; set; }

    /// <summary>
    /// The element may stand at the top of a file.
    /// </summary>
    public bool Toplevel { get; set; }

    /// <summary>
    /// Name of the method called once the element and its children are read.
    /// </summary>
    public string OnLoaded { get; set; }

    /// <summary>
    /// Fields the element exposes to the script scope of its children; the equations that read
    /// them are re-evaluated when they change.
    /// </summary>
    public string[] ScopeVariables { get; set; }

    /// <summary>
    /// Like ScopeVariables, but equations do not subscribe to their changes.
    /// </summary>
    public string[] ScopeNoDepsVariables { get; set; }

    public ScopingBehavior ScopingBehavior { get; set; }

    public InstantiationBehavior InstantiationBehavior { get; set; }
  }

  /// <summary>
  /// Marks the constructor the runtime calls to create a ZendazoObject; its parameters are
  /// injected dependencies.
  /// </summary>
  public class ZendazoConstructorAttribute : System.Attribute
  {
  }

  /// <summary>
  /// Maps an attribute of a Brooscript element to a property, e.g. [ZendazoProperty("text")]
  /// maps &lt;label text="..."/&gt;. The value set is either a constant or an IEquation.
  /// </summary>
  public class ZendazoPropertyAttribute : System.Attribute
  {
    /// <summary>
    /// Kept separately from _default so an explicit default of null can be told apart from having
    /// no default at all.
    /// </summary>
    private object _default;
    private bool _hasdefault;

    public ZendazoPropertyAttribute(string xmlname)
    {
      this.XmlName = xmlname;
    }

    /// <summary>
    /// The name of the property in xml.
    /// </summary>
    public string XmlName { get; set; }

    public bool Required { get; set; }

    public System.Type Type { get; set; }

    /// <summary>
    /// The property names the element, so it can be looked up under RegistryName.
    /// </summary>
    public bool IsNameProperty { get; set; }

    public string RegistryName { get; set; }

    /// <summary>
    /// The property holds the action run when the element is clicked.
    /// </summary>
    public bool IsClickAction { get; set; }

    public object DefaultValue
    {
      get
      {
        return _default;
      }
      set
      {
        _hasdefault = true;
        _default = value;
      }
    }

    public bool HasDefaultValue { get { return _hasdefault; } }
  }

  /// <summary>
  /// Marks the method that takes the child elements of a Brooscript element, e.g.
  /// [ZendazoChildObject("page")] takes each &lt;page/&gt; child.
  /// </summary>
  public class ZendazoChildObjectAttribute : System.Attribute
  {
    public ZendazoChildObjectAttribute() { }

    public ZendazoChildObjectAttribute(string xmlname)
    {
      this.XmlName = xmlname;
    }

    /// <summary>
    /// The name of the child element in xml; null takes every child of the method's type.
    /// </summary>
    public string XmlName { get; set; }

    public ChildCount Count { get; set; }
  }

  /// <summary>
  /// Marks the ICustomValue that parses and instantiates script values of the given type.
  /// </summary>
  public class ZendazoCustomValueAttribute : System.Attribute
  {
    public readonly System.Type Type;

    public ZendazoCustomValueAttribute(System.Type type)
    {
      this.Type = type;
    }
  }
}
