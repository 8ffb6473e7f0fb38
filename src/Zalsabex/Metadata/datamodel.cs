using System.Collections.Generic;

namespace Zalsabex.Metadata;

public interface ILocalizedItem
{
	IList<string> languages { get; set; }
	bool isNative { get; }
	string text { get; set; }
	string sortKey { get; set; }
}

#if SWIFT
public enum StreamingServicePreference : int
#else
public enum StreamingServicePreference
#endif
{
	Default,
	Tidal,
	Qobuz,
	KKBox,
}

#if SWIFT
public enum InstrumentationElementType : int
#else
public enum InstrumentationElementType
#endif
{
	Instrument,
	Ensemble
}

#if SWIFT
public enum MqaContentPreference : int
#else
public enum MqaContentPreference
#endif
{
	Default,
	Prefer,
	Avoid,
	ReallyAvoid
}

#if SWIFT
public enum EditedContentPreference : int
#else
public enum EditedContentPreference
#endif
{
	Default,
	Prefer,
}
