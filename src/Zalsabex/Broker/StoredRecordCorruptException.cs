/*
 * Signals a corrupt stored record as a kind of refusal to open storage.
 */
#nullable disable
using System;
using Zalsabex.Kv;

namespace Zalsabex.Broker;

public class StoredRecordCorruptException : StorageOpenRefusedException
{
    public StoredRecordCorruptException(string message, Exception inner) : base(message, inner) { }
}
