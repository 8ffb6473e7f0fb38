/*
 * Keeps the current media together with the play index it was stamped with, and holds queue items,
 * shuffle items and an optional cursor as plain fields.
 */
namespace Zalsabex.Broker.Transport
{
	using System;
	using System.Collections.Generic;

	internal sealed class LL_CurrentStream<TMedia> where TMedia : class {
		public TMedia Media { get { return _media; } }

		public bool		IsStampedWith			  (int playidx) => _playidx == playidx;
		public void		MakeCurrent				  (TMedia media, int playidx)	{ _media = media; _playidx = playidx; }
		/// <summary>
		/// Only the media is cleared; the stamp stays, so IsStampedWith still matches the last
		/// index.
		/// </summary>
		public void		Clear					  ()							{ _media = default; }
		public void		Lend					  (TMedia media, Action use)
		{
			// Puts the previous media back in finally, even when use throws.
			var save = _media;
			_media = media;
			try							{ use (); }
			finally						{ _media = save; }
		}

		private			int				_playidx			  = -1;
		private			TMedia			_media				  = default;
	}

	internal class QueueUndoState {
		internal List<TransportItem> Items;
		internal List<TransportItem> ShuffleItems;
		internal int?				Cursor;
	}
}
