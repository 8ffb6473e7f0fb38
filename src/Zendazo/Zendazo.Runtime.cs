using System; // don't remove

namespace Zendazo
{
  using Zendazo.Runtime;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  /// <summary>
  /// Broo script exception, thrown by broo when an unhandled exception occurs within a script. The original cause can be
  /// found in BrooScriptException.InnerException.
  /// </summary>
  public class BrooScriptException : BrooRuntimeException
  {
    /// <param name="inner">The inner exception.</param>
    public BrooScriptException(System.Exception inner)
      : base("Exception in brooscript", inner)
    {
      // Starts empty; frames are added after construction.
      this.StackFrames = new List<BrooStackFrame>();
    }

    /// <summary>
    /// Stackframes of the script at the point of the exception.
    /// </summary>
    public List<BrooStackFrame> StackFrames { get; private set; }

    public string GetBrooScriptStackTrace()
    {
      var s = new System.Text.StringBuilder();
      s.AppendLine("    Exception Message: " + this.InnerException.Message);
      s.AppendLine();
      // Max throws on an empty sequence, hence the 0 fallback. The width pads file:line columns.
      // For example, "a.brx:7" (7 chars) next to "lib.brx:120" (11 chars) gets 4 spaces.
      var maxlen = this.StackFrames.Count == 0 ? 0 : this.StackFrames.Max(sf => (sf.File + ":" + sf.Line.ToString()).Length);

      foreach (var stackframe in this.StackFrames)
      {
        var file = stackframe.File + ":" + stackframe.Line.ToString();
        // CodePtr prints as 6 hex digits and Offset as 4, so 255 becomes "0000ff". Lines end with
        // "\n" rather than AppendLine.
        s.AppendFormat("    at {0}{1} [{2:x6}:{3:x4}] {4}\n", file, new string(' ', maxlen - file.Length),
          stackframe.CodePtr, stackframe.Offset, stackframe.Name ?? "<unknown>");
      }
      return s.ToString();
    }

    public override string ToString()
    {
      var s = new StringBuilder();
      s.AppendLine("===[ BrooScript Exception ]============================================================");
      s.AppendLine();

      s.AppendLine($"{InnerException.GetType().FullName}: {InnerException.Message}");

      var maxlen = this.StackFrames.Count == 0 ? 0 : this.StackFrames.Max(sf => (sf.File + ":" + sf.Line.ToString()).Length);

      foreach (var stackframe in this.StackFrames)
      {
        var file = stackframe.File + ":" + stackframe.Line.ToString();
        s.AppendFormat("    at {0}{1} [{2:x6}:{3:x4}] {4}\n", file, new string(' ', maxlen - file.Length),
          stackframe.CodePtr, stackframe.Offset, stackframe.Name ?? "<unknown>");
      }

      s.AppendLine();
      s.AppendLine("===[ Managed Exception ]===============================================================");
      s.AppendLine();
      s.Append(InnerException.ToString());

      s.AppendLine();
      return s.ToString();
    }

    /// <summary>
    /// Set the name of the last stackframe.
    /// </summary>
    public void SetStackFrameName(string name)
    {
      // Last() throws InvalidOperationException when no frame has been added yet.
      this.StackFrames.Last().Name = name;
    }
  }
}
