using System;
using System.Reflection;

namespace Zalsabex {
	/// <summary>Indicates that the assembly expected, and will report, certificate errors.</summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
	public sealed class ReportAndAllowCertificateErrorsAttribute : Attribute {
		/// <summary>
		/// Only the assembly passed in is checked; a null assembly counts as not declaring the
		/// attribute.
		/// </summary>
		internal static bool IsDeclaredBy(Assembly asm) {
			return asm!=null && asm.GetCustomAttribute<ReportAndAllowCertificateErrorsAttribute>()!=null;
		}
	}
}
