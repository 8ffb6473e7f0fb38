/*
 * Per-profile values: index by Profile, or enumerate id and value pairs.
 */
using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Api
{
	public interface ProfileData<T> : IEnumerable<Tuple<Sooid, T>>
	{
		T this[Profile profile]  { get; }
	}
}
