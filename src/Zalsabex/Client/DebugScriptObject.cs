/*
 * Gives scripts logging, tracing, error raising and process exit through methods whose prefixes
 * mark how they are exposed. Each log method joins its arguments with spaces and tags the line
 * with "[ui]" before it goes to the matching Debug level.
 */
using System;
using Zendazo.Runtime;
using Eldelin;
using Zalsabex;

namespace Zalsabex.Client
{
	public class DebugScriptObject {

        /// <summary>
        /// This ends the whole application with the given exit code, not only the script.
        /// </summary>
        public void method_exit(int code) {
        	AppEnvironment.Exit(code);
        }

        public void constmethod_writeinfo(params string[] s) 
        {
            Debug.WriteInfo("[ui] {0}", string.Join(" ", s));
        }

        public void constmethod_writetrace(params string[] s) 
        {
            Debug.WriteTrace("[ui] {0}", string.Join(" ", s));
        }

        public void constmethod_writedebug(params string[] s) 
        {
            Debug.WriteDebug("[ui] {0}", string.Join(" ", s));
        }

        public void constmethod_writewarning(params string[] s) 
        {
            Debug.WriteWarning("[ui] {0}", string.Join(" ", s));
        }

        public void constmethod_writecritical(params string[] s) 
        {
            Debug.WriteCritical("[ui] {0}", string.Join(" ", s));
        }

        public void constmethod_writeerror(params string[] s) 
        {
            Debug.WriteError("[ui] {0}", string.Join(" ", s));
        }

        /// <summary>
        /// The joined words become the message of a plain Exception, which ends the current script
        /// call unless it is caught.
        /// </summary>
        public void constmethod_error(params string[] s) 
        {
        	throw new Exception(string.Join(" ", s));
        }

        /// <summary>
        /// This logs the label and the value, then returns the value unchanged, so it can wrap any
        /// expression without changing the result.
        /// </summary>
        public object constmethod_trace(string s, object o) 
        {
        	Debug.WriteTrace("[ui] TRACE VALUE {1}: {0}", o, s);
        	return o;
        }
    	
    	/// <summary>
    	/// Always reports "windows", whatever machine the code runs on.
    	/// </summary>
    	public string property_os { get { return "windows"; } }
    }
}
