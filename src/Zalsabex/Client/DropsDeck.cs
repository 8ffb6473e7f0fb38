using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using Zalsabex.Client.Models;
using QuameRio;

namespace Zalsabex.Client
{
		/// <summary>One Drops play: a deck of drop cards and the player over it.</summary>
		public sealed class DropsDeck : System.IDisposable
		{
				/// <summary>
				/// The native playback owns drop order and the playhead; the card list below only
				/// mirrors its Drops list.
				/// </summary>
				private readonly DropsNativePlayback _playback;
				private readonly DropClipPlayer _player;
				private readonly Library _library;
				private readonly ListDataSource<DropsDeckCard> _cards = new ListDataSource<DropsDeckCard>();
				private readonly DropsDeckCardSet<DropsDeckCard, DropEssential> _cardSet;
				private bool _textKnown;
				private bool _open;
				private bool _disposed;
				/// <summary>
				/// Count of card lookups now in flight, kept at or under MaxResolving by
				/// ResolveCards.
				/// </summary>
				private int _resolving;
				private DeckScroll _scroll;
				private const int MaxResolving = 2;
				/// <summary>
				/// How far from the playhead a card may be and still be picked for a lookup.
				/// </summary>
				private const int LookupRadius = 2;

				/// <summary>Raised when the deck or its player has changed.</summary>
				public event System.Action<DropsDeck> Changed;

				/// <summary>Raised when the player opens over the deck or closes back to it.</summary>
				public event System.Action<DropsDeck> OpenChanged;

				internal DropsDeck(Library library, DropsNativePlayback playback,
						DropClipPlayer player, string artist)
				{
						_library = library;
						_playback = playback;
						_player = player;
						Artist = artist ?? "";
						// The surface starts hidden and only SetOpen shows it, so a fresh deck
						// never shows a player it has not opened.
						_playback.SurfaceShown = false;
						// Cards are keyed by drop id, with a null id keyed as "", so a rebuilt
						// list can hand an existing card's state to its replacement and release
						// the cards that dropped out.
						_cardSet = new DropsDeckCardSet<DropsDeckCard, DropEssential>(
								e => e.DropId ?? "",
								c => c.Essential,
								e => new DropsDeckCard(e, _textKnown),
								(next, previous) => next.TakeOver(previous),
								c => c.Release());
						_playback.Changed += OnChanged;
				}

				public string Artist { get; }
				public bool PlayerOpen { get { return _open; } }
				internal DropsPlaybackState State { get { return _playback.State; } }
				internal SystemOutputStatus SystemOutput { get { return _playback.SystemOutput; } }
				public DropsDeckCard Current
				{
						get
						{
								// The index can be -1 or run past the list while the cards catch
								// up with playback, so out of range reads as no current card.
								return _playback.State.Index >= 0 && _playback.State.Index < _cards.Count
										? _cards[_playback.State.Index] : null;
						}
				}

				/// <summary>Install the deck together with its drop URLs. <paramref name="live"/>
				/// says whether the drop text is known. <paramref name="repopulate"/> swaps the
				/// whole deck for those drops.</summary>
				internal void Show(IReadOnlyList<DropEssential> drops, DateTime? urlsExpire,
						bool live, bool repopulate)
				{
						// Set before the cards are built, since new cards take this flag when they
						// are created.
						_textKnown = live;
						// Duplicates by key are dropped before playback sees the list, so a key
						// names at most one card.
						drops = drops == null ? null : _cardSet.Distinct(drops);
						if (repopulate)
						{
								_playback.Repopulate(drops, urlsExpire, _cardSet.KeyOf);
								return;
						}
						_playback.SetDrops(drops, urlsExpire);
				}

				////////////////////////////////////////////////////////////////
				// Exported script surface
				////////////////////////////////////////////////////////////////

				public ListDataSource<DropsDeckCard> property_cards { get { return _cards; } }
				public bool property_player_open { get { return _open; } }
				public string property_artist { get { return Artist; } }
				public int property_index { get { return _playback.State.Index; } }
				public int property_count { get { return _cards.Count; } }
				public bool property_can_next { get { return _playback.State.OffersNext; } }
				public bool property_can_previous { get { return _playback.State.OffersPrevious; } }
				public bool property_text_known { get { return _textKnown; } }
				/// <summary>True while playback is held for silence.</summary>
				public bool property_held_for_silence { get { return _playback.State.HeldForSilence; } }
				/// <summary>Which intro template applies. "fallback" beside the three templates.</summary>
				public string property_intro_template
				{
						get
						{
								switch (Intro().Template)
								{
										case DropsIntroTemplate.OneAlbum: return "one_album";
										case DropsIntroTemplate.MostlyOneAlbum: return "mostly_one_album";
										case DropsIntroTemplate.AlbumSpan: return "album_span";
										default: return "fallback";
								}
						}
				}
				/// <summary>The album titles for the intro.</summary>
				public string property_intro_album { get { return Intro().First >= 0 ? _cards[Intro().First].property_album_title : null; } }
				public string property_intro_last_album { get { return Intro().Last >= 0 ? _cards[Intro().Last].property_album_title : null; } }
				/// <summary>The one pick both indexes read, so the template and the albums match.</summary>
				private DropsIntroChoice Intro()
				{
						var titles = new string[_cards.Count];
						var years = new int?[_cards.Count];
						for (int i = 0; i < titles.Length; i++)
						{
								titles[i] = _cards[i].Essential.AlbumTitle;
								years[i] = _cards[i].Essential.ReleaseYear;
						}
						return DropsIntroCopy.Pick(titles, years);
				}
				public string property_phase { get { return _playback.State.Phase.ToString().ToLowerInvariant(); } }
				public int method_position_ms() { return (int)_playback.PositionMs; }
				public int method_length_ms() { return (int)_playback.LengthMs; }

				/// <summary>Start the drop at the index: opens the player and plays it. The
				/// player closes again when playback stays silent.</summary>
				public void method_open(int index)
				{
						if (_disposed) return;
						// PlayAsked fires before playback starts, so the zone can raise its
						// muted-device notice for this very attempt.
						if (PlayAsked != null) PlayAsked();
						// The player opens before Open so the surface is showing when playback
						// starts; if playback comes back silent at once it is closed again.
						SetOpen(true);
						_playback.Open(index);
						if (_playback.State.Phase == DropsPlaybackPhase.Idle) SetOpen(false);
				}

				/// <summary>Listen-later for the card at the index; an index out of range
				/// reports "none".</summary>
				public void method_toggle_listen_later(int index, System.Action<string, string> done)
				{
						if (index < 0 || index >= _cards.Count)
						{
								// Both values "none" tell the script the toggle did nothing.
								if (done != null) done("none", "none");
								return;
						}
						_cards[index].ToggleListenLater(_library, done);
				}

				public void method_next()
				{
						if (_disposed) return;
						if (PlayAsked != null) PlayAsked();
						_playback.Next();
				}
				public void method_previous()
				{
						if (_disposed) return;
						if (PlayAsked != null) PlayAsked();
						_playback.Previous();
				}
				public void method_pause() { if (!_disposed) _playback.Pause(); }
				/// <summary>Asks the player for the current state of the system output.</summary>
				internal void RefreshSystemOutput() { if (!_disposed) _playback.RefreshSystemOutput(); }

				/// <summary>Resume a paused drop.</summary>
				public void method_resume()
				{
						if (_disposed) return;
						if (PlayAsked != null) PlayAsked();
						_playback.Resume();
				}
				public void method_stop() { if (_disposed) return; _playback.Stop(); SetOpen(false); }

				/// <summary>Raised when a play control is used: open, next, previous, resume
				/// or a scroll that moves to another drop.</summary>
				internal event System.Action PlayAsked;

				/// <summary>Open and close the player. The deck stays under it.</summary>
				private void SetOpen(bool open)
				{
						// Repeated calls with the same value raise no events, so Dispose and the
						// silent checks may call this freely.
						if (open == _open) return;
						_open = open;
						_playback.SurfaceShown = open;
						if (Changed != null) Changed(this);
						if (OpenChanged != null) OpenChanged(this);
				}

				/// <summary>The carousel's tap: pause or play, as DropsDeckRules decides.</summary>
				public void method_tap()
				{
						if (_disposed) return;
						// A hold for silence may already be stale: the output is read again first,
						// and if the hold clears, this tap only wakes playback and does not also
						// pause or play.
						if (_playback.State.HeldForSilence)
						{
								_playback.RefreshSystemOutput();
								if (!_playback.State.HeldForSilence) return;
						}
						switch (DropsDeckRules.Tap(_playback.State.Phase, _playback.State.HeldForSilence))
						{
								case DropsTap.Pause: _playback.Pause(); break;
								case DropsTap.Resume: method_resume(); break;
						}
				}

				/// <summary>Mouse scroll across the deck: one drop per whole notch.
				/// <paramref name="scale"/> sets the spacing of a step.</summary>
				public void method_scroll(double amount, bool pixels, double scale)
				{
						if (_disposed) return;
						// Feed gathers partial notches over time and returns whole steps only;
						// zero means this event moved no drop.
						int steps = _scroll.Feed(amount, pixels, DeckScroll.Spacing(scale),
								_playback.State.Index, _cards.Count, System.Environment.TickCount64);
						if (steps == 0) return;
						if (PlayAsked != null) PlayAsked();
						// The target index is not clamped here; Feed is given the index and the
						// card count to bound the steps.
						_playback.Open(_playback.State.Index + steps);
				}

				/// <summary>The scroll gesture ended: the next sequence is a new one.</summary>
				public void method_scroll_end() { _scroll.End(); }

				public void Dispose()
				{
						// Set first so that callbacks arriving during teardown, such as lookup
						// completions, return without work.
						_disposed = true;
						foreach (var card in _cards) card.Release();
						// Unhooked before the playback is disposed, so its teardown cannot call
						// OnChanged on a half-disposed deck.
						_playback.Changed -= OnChanged;
						_playback.Dispose();
						_player.Dispose();
						// Faces are hidden after the cards are released, so nothing keeps showing
						// a drop that is gone.
						for (int i = 0; i < _cards.Count; i++) _cards[i].SetFace(DropsCardFace.Plain);
						SetOpen(false);
				}

				////////////////////////////////////////////////////////////////
				// Behind the deck
				////////////////////////////////////////////////////////////////

				/// <summary>Keep a couple of lookups in flight around the playhead, never the
				/// whole deck.</summary>
				private void ResolveCards()
				{
						// Each finished lookup lowers the count and calls this again, so the loop
						// refills the slots one at a time as they free up.
						while (!_disposed && _resolving < MaxResolving)
						{
								// A card already settled or in flight is marked busy so it is
								// never looked up twice.
								var busy = new bool[_cards.Count];
								for (int i = 0; i < busy.Length; i++) busy[i] = _cards[i].Settled || _cards[i].Resolving;
								int next = DropsCardLinks.NextToResolve(_playback.State.Index, busy, LookupRadius);
								if (next < 0) return;
								_resolving++;
								_cards[next].Resolve(_library, card => { _resolving--; ResolveCards(); });
						}
				}

				private void OnChanged()
				{
						var drops = _playback.Drops;
						// The cards are rebuilt only when the drop list differs by count or by any
						// entry, so plain state changes keep the same card objects.
						bool same = drops.Count == _cards.Count;
						for (int i = 0; same && i < drops.Count; i++) same = _cards[i].Essential == drops[i];
						if (!same)
						{
								var next = _cardSet.Update(drops);
								_cards.Replace(next);
						}
						ResolveCards();
						var s = _playback.State;
						for (int i = 0; i < _cards.Count; i++)
								_cards[i].SetFace(DropsDeckRules.Face(s.Phase, i == s.Index, s.HeldForSilence));
						// A drop that turns silent closes the player; SetOpen raises Changed then,
						// so the return avoids raising it twice.
						if (_open && s.Phase == DropsPlaybackPhase.Idle) { SetOpen(false); return; }
						if (Changed != null) Changed(this);
				}
		}
}
