namespace Zalsabex.Metadata.Credits;

#if SWIFT
public enum CreditType : int
#else
public enum CreditType
#endif
{
	MainPerformer,
	Performer,
	Conductor,
	Ensemble,
	Composer,
	Production,
	Unknown
}
