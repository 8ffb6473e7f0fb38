using System;
using System.Windows;

using Zendazo;

namespace Zalsabex.Client.Models
{
	/// <summary>
	/// Disposable wrapper over a data object, with selection state, Refresh and a change event.
	/// </summary>
	public interface VirtualQueryElementWrapper : IDisposable
	{
		bool IsSelected { get; }

		object Data { get; }

		void Refresh();

		event Action<VirtualQueryElementWrapper>Changed;
	}
} // ns
