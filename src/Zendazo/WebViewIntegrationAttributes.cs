namespace Zendazo
{
  /// <summary>
  /// Marks a web view integration: its page interface or its connection, under the integration's
  /// name. The integration generator reads it to write the connection's dispatch and the page shim.
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Interface)]
  public class WebViewIntegrationAttribute : System.Attribute
  {
    public WebViewIntegrationAttribute(string name)
    {
      this.Name = name;
    }

    public string Name { get; set; }

    public WebViewIntegrationCardinality Cardinality { get; set; }

    /// <summary>
    /// The bridge contract version the integration speaks, e.g. "1.2".
    /// </summary>
    public string Contract { get; set; }
  }

  /// <summary>
  /// Marks a method the page may call on the shell (on a connection) or the shell on the page (on
  /// a page interface).
  /// </summary>
  [System.AttributeUsage(System.AttributeTargets.Method)]
  public class IntegrationMethodAttribute : System.Attribute
  {
    /// <summary>
    /// The method receives the integration's state pushes.
    /// </summary>
    public bool State { get; set; }
  }
}
