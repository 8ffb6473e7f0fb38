/*
 * Enumerates two certificate validation modes, with values 0 and 1.
 */
namespace Base {
	internal enum CertificateValidation {
		Strict = 0,
		ReportAndAllowErrors = 1,
	}
}
