/*
 * Counts layer renders, equation evaluations, method calls and timer callbacks while enabled; a
 * caller takes a snapshot before and after some work and subtracts them to get that span's counts.
 */
namespace Zendazo.Runtime
{
	public struct PerfCounts
	{
		public int LayerRenders, EquationEvaluations, MethodCalls, TimerCallbacks;

		/// <summary>
		/// Subtracts field by field: 15 renders at end minus 12 at start gives 3.
		/// </summary>
		public static PerfCounts operator -(PerfCounts end, PerfCounts start)
		{
			return new PerfCounts
			{
				LayerRenders = end.LayerRenders - start.LayerRenders,
				EquationEvaluations = end.EquationEvaluations - start.EquationEvaluations,
				MethodCalls = end.MethodCalls - start.MethodCalls,
				TimerCallbacks = end.TimerCallbacks - start.TimerCallbacks,
			};
		}
	}

	public static class PerfCounters
	{
		public volatile static bool Enabled;
		private static int _layerRenders, _equationEvaluations, _methodCalls, _timerCallbacks;

		public static void LayerRender() { if (Enabled) _layerRenders++; }
		public static void EquationEvaluation() { if (Enabled) _equationEvaluations++; }
		public static void MethodCall() { if (Enabled) _methodCalls++; }
		public static void TimerCallback() { if (Enabled) _timerCallbacks++; }

		/// <summary>
		/// Copies the running totals, which nothing here resets.
		/// </summary>
		public static PerfCounts Take()
		{
			return new PerfCounts
			{
				LayerRenders = _layerRenders,
				EquationEvaluations = _equationEvaluations,
				MethodCalls = _methodCalls,
				TimerCallbacks = _timerCallbacks,
			};
		}
	}
}
