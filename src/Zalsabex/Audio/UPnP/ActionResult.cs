/*
 * Carries the outcome of a UPnP action: either a failure flag with a message, or the returned
 * output arguments keyed by argument name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Zalsabex.Audio.UPnP
{

	public class ActionResult : Dictionary<string, string>
  {
		public readonly bool Failed;
		public readonly string FailureMessage;

		public ActionResult(bool failed, string failuremessage)
    {
			Failed = failed;
			FailureMessage = failuremessage;
		}

		/// <summary>
		/// Copy constructor: the base dictionary copies the entries, and the failure fields are
		/// copied here.
		/// </summary>
		public ActionResult(ActionResult existing)
      : base(existing)
    {
			Failed = existing.Failed;
			FailureMessage = existing.FailureMessage;
		}
		
		/// <summary>
		/// A failed result prints only its message; a successful one lists each entry on its own
		/// line.
		/// </summary>
		public override string ToString()
    {
			if(Failed)
				return "UPnP ActionResult={ FAILED=" + FailureMessage + " }";
			var sb = new StringBuilder();
			sb.AppendLine("UPnP ActionResult={");
			foreach(var item in this)
				sb.AppendLine(String.Format(CultureInfo.InvariantCulture, " {0}={1}", item.Key, item.Value));
			sb.AppendLine("}");
		  return sb.ToString();
		}

	}
}
