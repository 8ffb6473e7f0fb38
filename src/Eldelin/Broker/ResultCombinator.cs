/*
 * Joins two asynchronous results into one callback. Callback1 and Callback2 may arrive in either
 * order, and once both have succeeded the transform of the two values goes to the callback. A
 * failure is forwarded at once as a Result<R>.
 */
using System;
using Base;
using Zalsabex.Broker;


namespace Eldelin.Broker
{
	class ResultCombinator<A1, A2, R>
	{
		readonly Func<A1, A2, R> _transform;
		readonly ResultCallback<R> _callback;

		A1 _result1;
		bool _gotresult1;

		A2 _result2;

		bool _gotresult2;
		/// <summary>
		/// Set by the first failure; after that, every call on either callback returns without
		/// doing anything.
		/// </summary>
		bool _fail;

		public ResultCombinator(Func<A1, A2, R> transform, ResultCallback<R> callback)
		{
			_callback = callback;
			_transform = transform;
		}

		public void Callback1(Result<A1> result)
		{
			if (_fail)
			{
				return;
			}

			if (!result.IsSuccess)
			{
				_fail = true;
				_callback(new Result<R>(result));
				return;
			}
			_result1 = result.Value;
			_gotresult1 = true;

			if (_gotresult1 && _gotresult2)
			{
				_callback(_transform(_result1, _result2));
			}
		}

		public void Callback2(Result<A2> result)
		{
			if (_fail)
			{
				return;
			}
			if (!result.IsSuccess)
			{
				_fail = true;
				_callback(new Result<R>(result));
				return;
			}
			_result2 = result.Value;
			_gotresult2 = true;

			if (_gotresult1 && _gotresult2)
			{
				_callback(_transform(_result1, _result2));
			}
		}
	}
}
