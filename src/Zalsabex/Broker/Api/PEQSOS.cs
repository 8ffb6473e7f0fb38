/*
 * Five coefficients, A1, A2, B0, B1 and B2, with no A0. Each is read and set one at a time, so
 * changing all five takes five calls and five callbacks.
 */
using System;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	#region Interfaces

	[ByRef]
	public interface PEQSOS
	{
		// Accessors
		// --- State ---
		double A1
		{
			get;
		}
		double A2
		{
			get;
		}
		double B0
		{
			get;
		}
		double B1
		{
			get;
		}
		double B2
		{
			get;
		}
		// --- Setters ---
		void SetA1(double value, ResultCallback cb_result);
		void SetA2(double value, ResultCallback cb_result);
		void SetB0(double value, ResultCallback cb_result);
		void SetB1(double value, ResultCallback cb_result);
		void SetB2(double value, ResultCallback cb_result);
		// Methods
		// -- Many-to-Many Relation ---
		DataList<PEQChannel> Channels
		{
			get;
		}
		// Events
		event Action<PEQSOS> Changed;
	}
	#endregion
}
