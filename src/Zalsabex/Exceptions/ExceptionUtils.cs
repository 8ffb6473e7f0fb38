/*
 * Renders exceptions and system details as plain text for diagnostic logs. ExceptionToString walks
 * an exception chain innermost first. When the exception's type comes from a loaded Broo.Runtime
 * assembly, it adds a script stack trace. Each level ends with a stack trace formatted frame by
 * frame through _EnhancedStackTrace, _StackFrameToString and _CleanTypeName. Most fields are read
 * inside their own try, so a failing property writes a COULD NOT GET line instead of losing the
 * whole report. SysInfoToString lists time, device, version, assembly, CPU, GPU and screen
 * details, and the assembly it reports is cached in a static field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;


namespace Zalsabex.Exceptions
{
  public static class ExceptionUtils
  {
    /// <summary>
    /// Filled by GetParentAssembly on its first call and reused afterwards; null means it has not
    /// been resolved yet.
    /// </summary>
    private static Assembly _objParentAssembly = null;

    /// <summary>
    /// Returns a multi-line report in which type labels each field and prefix, when not null, goes
    /// before the message as "prefix: ". For A wrapping B wrapping C, C is written first and
    /// labelled Inner, then B and A both as Outer, because every level that has an inner exception
    /// relabels itself.
    /// </summary>
    [RequiresUnreferencedCode("Uses reflection on Broo.Runtime for script stack traces, Assembly.GetType for dynamic Broo exception handling, Exception.TargetSite, and StackFrame.GetMethod for diagnostic stack traces. Only used for logging; trimming may omit some metadata but the fallback strings are still produced.")]
    public static string ExceptionToString(string type, Exception objException, string prefix = null)
    {
      StringBuilder objSB = new StringBuilder();

      //If this is a BrooScriptException, the upper exception will have a stack trace - so we need to extract the proper script call stack from this as well
      string strBroo = null;
      // Looks up Broo.Runtime by name among the loaded assemblies, and produces no script section
      // when it is not loaded. Any failure here, such as the type not being found or the invoke
      // throwing, is swallowed and leaves strBroo null.
      try
      {
        {
          Assembly assm = null;
          foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            if (a.GetName().Name == "Broo.Runtime")
            {
              assm = a;
              break;
            }

          if (assm != null)
          {
            Type typBrooException = assm.GetType("Broo.BrooScriptException");
            // Only exceptions assignable to that type get the reflected GetBrooScriptStackTrace
            // call, which is invoked on the exception itself with no arguments.
            if (typBrooException.IsAssignableFrom(objException.GetType()))
                strBroo = (string) typBrooException.GetMethod("GetBrooScriptStackTrace").Invoke(objException, System.Array.Empty<object>());
          }
        }
      } catch {}

      // The script section comes before everything else in the report, including any inner
      // exception.
      if (strBroo != null)
      {
        objSB.Append("--[ BROOSCRIPT EXCEPTION ]-------------------------------------------\n");
        objSB.Append('\n');
        objSB.Append(strBroo);
        objSB.Append('\n');
      }

      // The recursion runs before this level's fields are written, so the inner report, with its
      // own stack trace, appears above the outer one. After it, this level's label is forced to
      // "Outer " whatever type was passed in.
      if (objException.InnerException != null)
      {
        objSB.Append("--[ INNER EXCEPTION ]------------------------------------------------\n");
        objSB.Append(ExceptionToString("Inner ", objException.InnerException));
        objSB.Append('\n');
        objSB.Append("--[ OUTER EXCEPTION ]------------------------------------------------\n");
        type = "Outer ";
      }

      // Headers are padded so the values line up in one column, and the newline sits outside each
      // try so that a failure still ends the line.
      objSB.Append("   " + type + "Exception Source:      ");
      try
      {
          objSB.Append(objException.Source);
      }
      catch (Exception e)
      {
          objSB.Append("COULD NOT GET SOURCE: " + e.Message);
      }
      objSB.Append('\n');
      objSB.Append("   " + type + "Exception Type:        ");
      try
      {
        objSB.Append(objException.GetType().FullName);
      }
      catch (Exception e)
      {
        objSB.Append("COULD NOT GET TYPE: " + e.Message);
      }
      objSB.Append('\n');
      objSB.Append("   " + type + "Exception Target Site: ");
      try
      {
        // A failing DeclaringType lookup only drops the type part and leaves the bare method name.
        // A null TargetSite makes the Name access below throw as well, and the outer catch reports
        // it.
        try
        {
          objSB.Append(objException.TargetSite.DeclaringType.Name);
          objSB.Append('.');
        }
        catch {}
        objSB.Append(objException.TargetSite.Name);
      }
      catch (Exception e)
      {
        objSB.Append("COULD NOT GET TARGETSITE: " + e.Message);
      }
      objSB.Append('\n');
      objSB.Append("   " + type + "Exception Message:     ");
      try
      {
        // The prefix is written only at the level it was passed to, since the recursive call for
        // the inner exception passes none.
        if (prefix != null)
          objSB.Append(prefix + ": ");

        objSB.Append(objException.Message);
      }
      catch (Exception e)
      {
        objSB.Append("COULD NOT GET MESSAGE: " + e.Message);
      }
      objSB.Append('\n');
      objSB.Append("   " + type + "Exception Data:        ");
      // Each Data entry starts on its own indented line below the header, as data[key] = 'value';
      // with no entries the header line ends with none.
      bool fHasData = false;
      foreach (DictionaryEntry o in objException.Data)
      {
        objSB.Append($"\n      data[{o.Key}] = '{o.Value}'");
        fHasData = true;
      }
      if (!fHasData)
        objSB.Append("none\n");
      else
        objSB.Append('\n');

      try
      {
        // The stack trace is built with file info requested, so frames can carry source file, line
        // and column when symbols exist. A failure appends the full text of the formatting
        // exception instead.
        objSB.Append(_EnhancedStackTrace(type, new StackTrace(objException, true)));
      }
      catch (Exception e)
      {
        objSB.Append("COULD NOT GET STACKTRACE: " + e.ToString());
      }

      return objSB.ToString();
    }

    public static string SysInfoToString()
    {
      StringBuilder objSB = new StringBuilder();
      DateTimeOffset objTime = DateTimeOffset.Now;
      // The offset is written as signed two-digit hours, a colon and two-digit minutes. An offset
      // of -5:30 gives Hours -5 as "-05" and Minutes -30, made positive, as "30", so the result is
      // "-05:30". A zero offset gives "+00:00", because zero uses the first format section.
      string strOffsetTime = string.Format("{0}:{1}", objTime.Offset.Hours.ToString("+00;-00"), Math.Abs(objTime.Offset.Minutes).ToString("00"));

      objSB.Append("Local Time:            ");
      // The month comes before the day, and the hour is the local 24-hour value.
      objSB.AppendFormat("{0:00}/{1:00}/{2:0000} {3:00}:{4:00}:{5:00} {6}\n", objTime.Month, objTime.Day, objTime.Year, objTime.Hour, objTime.Minute, objTime.Second, strOffsetTime);

      objSB.Append("Device Serial Number:  ");
      objSB.AppendLine(Eldelin.Debug.SerialNumber);

      // The User Id line appears only when a user id is set.
      if (Eldelin.Debug.UserId != null)
      {
        objSB.Append("User Id:               ");
        objSB.AppendLine(Eldelin.Debug.UserId);
      }

      objSB.Append("Zalsabex Version:       ");
      objSB.AppendLine((string)Eldelin.Debug.Version);

      objSB.AppendFormat("OS Version:            {0}\n", AppEnvironment.OSVersion);
      PlatformToolsAccess.UnhandledExceptionPlatform.AppendHardwareVersion(objSB);
      objSB.Append('\n');

      objSB.Append("Application Domain:    ");
      try
      {
        objSB.AppendLine(AppDomain.CurrentDomain.FriendlyName);
      }
      catch (Exception e)
      {
        objSB.AppendLine(e.Message);
      }

      // Codebase and full name both come from the cached parent assembly. If either throws, its
      // message is written as the value, so the label still gets a line.
      objSB.Append("Assembly Codebase:     ");
      try
      {
        objSB.AppendLine(GetParentAssembly().CodeBase);
      }
      catch (Exception e)
      {
        objSB.AppendLine(e.Message);
      }

      objSB.Append("Assembly Full Name:    ");
      try
      {
        objSB.AppendLine(GetParentAssembly().FullName);
      }
      catch (Exception e)
      {
        objSB.AppendLine(e.Message);
      }

      int i = 0;
      // i numbers the CPUs from 0 in enumeration order and advances for every CPU, even one with
      // no known fields, so each label matches the CPU's position. Each CPU block starts with a
      // blank line.
      foreach (CpuInfo cpuInfo in CpuInfo.GetCpuInfos())
      {
        objSB.Append('\n');

        // A null description is written as empty text. For example, a description with 3400 MHz
        // and 64-bit gives the description followed by "3400 MHz (64-bit)".
        if ((cpuInfo.Description != null) || cpuInfo.MaxClockSpeed.HasValue || cpuInfo.Is64Bit.HasValue)
        {
          objSB.AppendFormat("CPU{0} Description:      ", i);
          objSB.Append(cpuInfo.Description + " ");
          if (cpuInfo.MaxClockSpeed.HasValue)
            objSB.AppendFormat("{0} MHz ", cpuInfo.MaxClockSpeed);
          if (cpuInfo.Is64Bit.HasValue)
            objSB.AppendFormat("({0})", cpuInfo.Is64Bit.Value ? "64-bit" : "32-bit");
          objSB.Append('\n');
        }

        // The cores line is written when either count is known; with only a logical count of 8 it
        // reads "Logical: 8".
        if (cpuInfo.NumberOfCores.HasValue || cpuInfo.NumberOfLogicalProcessors.HasValue)
        {
          objSB.AppendFormat("CPU{0} Num Cores:        ", i);
          if (cpuInfo.NumberOfCores.HasValue)
            objSB.Append("Physical: " + cpuInfo.NumberOfCores.Value + " ");
          if (cpuInfo.NumberOfLogicalProcessors.HasValue)
            objSB.Append("Logical: " + cpuInfo.NumberOfLogicalProcessors.Value);

          objSB.Append('\n');
        }

        ++i;
      }

      i = 0;
      #pragma warning disable RECS0165 // This is a call to a logging-like method that still needs the object parameter(s). This call does not do anything.
      foreach (GpuInfo gpuInfo in GpuInfo.GetGpuInfos())
      {
        objSB.Append('\n');

        if ((gpuInfo.Description != null) || gpuInfo.AdapterRam.HasValue)
        {
          objSB.AppendFormat("GPU{0} Description:      ", i);
          objSB.Append(gpuInfo.Description + " ");
          // AdapterRam is printed as stored, followed by MB; no conversion happens here.
          if (gpuInfo.AdapterRam.HasValue)
            objSB.AppendFormat("{0} MB", gpuInfo.AdapterRam);
          objSB.Append('\n');
        }

        // The video mode and the driver version each get their own line, and only when they are
        // not null.
        if (gpuInfo.VideoMode != null)
        {
          objSB.AppendFormat("GPU{0} Video Mode:       ", i);
          objSB.AppendLine(gpuInfo.VideoMode);
        }

        if (gpuInfo.DriverVersion != null)
        {
          objSB.AppendFormat("GPU{0} Driver Version:   ", i);
          objSB.AppendLine(gpuInfo.DriverVersion);
        }

        ++i;
      }
      #pragma warning restore RECS0165

      i = 0;
      foreach (ScreenInfo screenInfo in ScreenInfo.GetScreenInfos())
      {
        objSB.Append('\n');
        // Every screen gets both lines; the primary screen's name is followed by (primary).
        objSB.AppendFormat("SCREEN{0} Name:          {1} {2}\n", i, screenInfo.Name, (screenInfo.IsPrimary ? "(primary)" : ""));
        objSB.AppendFormat("SCREEN{0} Bounds:        {1},{2} {3}x{4}\n", i, screenInfo.X, screenInfo.Y, screenInfo.Width, screenInfo.Height);
        ++i;
      }

      return objSB.ToString();
    }

    /// <summary>
    /// Resolves the assembly once and caches it: the entry assembly when there is one, otherwise
    /// the assembly returned by Assembly.GetCallingAssembly for this call.
    /// </summary>
    internal static Assembly GetParentAssembly()
    {
      if (_objParentAssembly == null)
      {
        if (Assembly.GetEntryAssembly() == null)
          _objParentAssembly = Assembly.GetCallingAssembly();
        else
          _objParentAssembly = Assembly.GetEntryAssembly();
      }

      return _objParentAssembly;
    }

    /// <summary>
    /// This function resolves stack trace detail a little bit better. Stack traces
    /// in C# don't return the data types, and only relative directory for source files.
    /// This is a more problematic situation for the end-user, since it is really what
    /// they are exposed to. Anything we can do to reduce confusion and obfuscation is a plus.
    /// </summary>
    /// <param name="objStackTrace"/>
    /// <returns></returns>
    private static string _EnhancedStackTrace(string type, StackTrace objStackTrace)
    {
      StringBuilder strSB = new StringBuilder();
      // The header carries the same label as the exception fields; when there are no frames, only
      // the header is returned.
      strSB.Append("\n   --[ " + type + "Stack Trace ]------------\n");
      StackFrame[] s = objStackTrace.GetFrames();
      if (s != null)
      {
        // Frames are written in the order GetFrames returns them, each as a signature line
        // followed by a location line.
        for (int k = 0; k < s.Length; k++)
        {
          strSB.Append(_StackFrameToString(s[k]));
        }
      }

      return strSB.ToString();
    }

    /// <summary>
    /// Writes an indented signature such as N.Outer/Inner.Run(String name, Int32 count), using
    /// short parameter type names, then a more deeply indented location line. A frame without a
    /// method gives UNKNOWN in place of the signature.
    /// </summary>
    [RequiresUnreferencedCode("Uses StackFrame.GetMethod() and Module.Assembly.CodeBase for diagnostic stack trace formatting. Intended only for debug/exception logging; may lose method metadata under trimming.")]
    private static string _StackFrameToString(StackFrame sf)
    {
      StringBuilder strSB = new StringBuilder();
      int intParam;

      // Build method signature.
      MethodBase mb = sf.GetMethod();
      if (mb == null)
      {
        strSB.Append("   UNKNOWN\n");
      }
      else
      {
        strSB.Append("   ");
        if (mb.DeclaringType != null)
        {
          strSB.Append(_CleanTypeName(mb.DeclaringType));
          strSB.Append('.');
        }
        strSB.Append(mb.Name);

        ParameterInfo[] objParameters = sf.GetMethod().GetParameters();
        strSB.Append('(');
        intParam = 0;
        foreach (ParameterInfo info in objParameters)
        {
          // Counting the parameters puts ", " before every parameter except the first.
          intParam++;
          if (intParam > 1)
            strSB.Append(", ");

          strSB.Append(info.ParameterType.Name);
          strSB.Append(' ');
          strSB.Append(info.Name);
        }
        strSB.Append(')');
        strSB.Append('\n');
      }

      // Build source line location...
      strSB.Append("       ");
      if ((sf.GetFileName() == null) || (sf.GetFileName().Length == 0))
      {
        try
        {
          strSB.Append(Path.GetFileName(sf.GetMethod().Module.Assembly.CodeBase));
        }
        catch {}
        if (sf.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
          strSB.Append($", IL {sf.GetILOffset()}");
        if (sf.GetNativeOffset() != StackFrame.OFFSET_UNKNOWN)
          strSB.Append($", N {sf.GetNativeOffset()}");
      }
      else
      {
        try
        {
          strSB.Append(Path.GetFileName(sf.GetFileName()));
        }
        catch {}
        strSB.Append($", line {sf.GetFileLineNumber()}");
        strSB.Append($", col {sf.GetFileColumnNumber()}");
        if (sf.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
          strSB.Append($", IL {sf.GetILOffset()}");
        if (sf.GetNativeOffset() != StackFrame.OFFSET_UNKNOWN)
          strSB.Append($", N {sf.GetNativeOffset()}");
      }
      strSB.Append('\n');
      return strSB.ToString();
    }

    /// <summary>
    /// Nested types are joined to their enclosing types with '/', and only the outermost type gets
    /// the namespace. So Inner nested in Outer in namespace N gives N.Outer/Inner, and a type with
    /// no namespace is just its name.
    /// </summary>
    private static string _CleanTypeName(Type t)
    {
      if (t == null)
        return "<null>";

      if (t.DeclaringType != null)  //Nested class or type, use Enclosing[Outter][Inner]Type
        return _CleanTypeName(t.DeclaringType) + '/' + t.Name;

#pragma warning disable RECS0018 // This comparison will always have the same result
      if (t.Namespace != null)  //Use the current type in the full namespace
        return t.Namespace + '.' + t.Name;
      else
        return t.Name;
#pragma warning restore RECS0018 // This comparison will always have the same result
    }
  }
}
