using System;

namespace Zendazo.Api
{
	/// <summary>
	/// The steps of a paced drag as one backend sends them; <see cref="PacedDrag.Play"/> calls them in
	/// order, each inside a frame.
	/// </summary>
	public interface IPacedDragSteps
	{
		bool TargetAlive { get; }
		bool Press();
		/// <summary>Moves to fraction <paramref name="t"/> (0..1) of the path; false when the press was lost.</summary>
		bool Move(double t);
		bool Release();
		void Cancel();
		/// <summary>The cancel could not be dispatched; apply it later.</summary>
		void DeferCancel(Exception error);
	}
}
