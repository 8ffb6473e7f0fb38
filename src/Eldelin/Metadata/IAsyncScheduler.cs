/*
 * Declares contracts for queueing AsyncWork and for tracking asynchronous operations, their errors
 * and a PebbleContext.
 */
using System;
using Eldelin.Msg.Metadata;

namespace Eldelin.Metadata {
	public interface IAsyncScheduler {
		void Enqueue(AsyncWork work);
	}

	public interface IAsyncState {
		string Name { get; }
		void BeganAsyncOperation();
		void EndedAsyncOperation(Exception error);
		void EndedAsyncOperation();
		void CheckError();
		Exception CheckErrorNoThrow();

		PebbleContext Pebble { get; }
	}
}
