/*
 * Enumerations for how a type is remoted, whether it persists, and which form a property takes.
 * Every member has an explicit number, so reordering members does not change their values.
 */
using System;
using System.Buffers.Binary;
using Messaging;

namespace Zalsabex.Broker.Remoting
{
	public enum RemotingStrategy
	{
		Reference = 0,
		Value = 1
	}

    public enum TypePersistence
	{
		Persistent = 0,
		Transient = 1
	}

	public enum PropertyType
	{
		Int = 0,
		Long = 1,
		Bool = 2,
		Guid = 3,
		Sooid = 4,
		Double = 5,
		Float = 6,
		Char = 7,

		DateTime = 8,
		Enum = 9,

		/// <summary>
		/// Each nullable code is its plain code plus ten: Int 0 becomes 10, and Enum 9 becomes 19.
		/// </summary>
		NullableInt = 10,
		NullableLong = 11,
		NullableBool = 12,
		NullableGuid = 13,
		NullableSooid = 14,
		NullableDouble = 15,
		NullableFloat = 16,
		NullableChar = 17,

		NullableDateTime = 18,
		NullableEnum = 19,

		String = 20,
		ByteArray = 21,
		Message = 22,	// any class implementing IMessage
		Object = 23,
		LengthPrefixed = 24,
	}
}
