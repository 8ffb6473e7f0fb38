/*
 * Describes a widget state as two bit masks over the same eight flags: PlusState holds flags that
 * must be on, and MinusState holds flags that must be off. Set(string) parses comma-separated flag
 * names into the masks, and ToString writes them back in a fixed order. Match tests a drawable's
 * required state against an actual state, reading only the actual state's PlusState. Equality
 * compares both masks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace QuameRio
{
	public struct WidgetState
	{
		public int PlusState;
		public int MinusState;

		public static bool operator==(WidgetState left, WidgetState right)
		{
			return left.PlusState == right.PlusState && left.MinusState == right.MinusState;
		}

		public static bool operator!=(WidgetState left, WidgetState right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			if (!(obj is WidgetState)) return false;
			var other = (WidgetState)obj;
			return other.PlusState == PlusState && other.MinusState == MinusState;
		}

		public override int GetHashCode()
		{
			// XOR lets different states share a hash; for example, Plus=1/Minus=1 hashes to 0, the
			// same as Empty. Equal states still always hash alike.
			return PlusState ^ MinusState;
		}

		/// <summary>
		/// Empty is the default value with both masks zero; HoveredState compares against it to
		/// detect first use.
		/// </summary>
		public static WidgetState Empty;
		public const int Selected = 1 << 0;
		public const int Selected2 = 1 << 1;
		public const int Marked = 1 << 2;
		public const int Checked = 1 << 3;
		public const int Hover = 1 << 4;
		public const int Pressed = 1 << 5;
		public const int Insensitive = 1 << 6;
		public const int LongPressed = 1 << 7;

		static WidgetState _hov = new WidgetState();

		public static WidgetState HoveredState 
		{
			get {
				// On first access _hov equals Empty, so Hover is ORed into PlusState, giving
				// Plus=16 and Minus=0. Later accesses skip this and return a copy of the struct.
				if (_hov == Empty)
					_hov.Set(Hover, true);
				return _hov;
			}
		}

		/// <summary>
		/// Each flag emits its plus form before its minus form, in declaration order. For example,
		/// Plus=Selected|Hover with Minus=Pressed gives "+selected,+hover,-pressed".
		/// </summary>
		public override string ToString()
		{
			var lst = new List<string>();
			if ((PlusState & Selected) != 0)
				lst.Add("+selected");
			if ((MinusState & Selected) != 0)
				lst.Add("-selected");
			if ((PlusState & Selected2) != 0)
				lst.Add("+selected2");
			if ((MinusState & Selected2) != 0)
				lst.Add("-selected2");
			if ((PlusState & Marked) != 0)
				lst.Add("+marked");
			if ((MinusState & Marked) != 0)
				lst.Add("-marked");
			if ((PlusState & Checked) != 0)
				lst.Add("+checked");
			if ((MinusState & Checked) != 0)
				lst.Add("-checked");
			if ((PlusState & Hover) != 0)
				lst.Add("+hover");
			if ((MinusState & Hover) != 0)
				lst.Add("-hover");
			if ((PlusState & Pressed) != 0)
				lst.Add("+pressed");
			if ((MinusState & Pressed) != 0)
				lst.Add("-pressed");
			if ((PlusState & Insensitive) != 0)
				lst.Add("+insensitive");
			if ((MinusState & Insensitive) != 0)
				lst.Add("-insensitive");
			if ((PlusState & LongPressed) != 0)
				lst.Add("+longpressed");
			if ((MinusState & LongPressed) != 0)
				lst.Add("-longpressed");
			return String.Join(",", lst.ToArray());
		}

		/// <summary>
		/// A flag in neither of the drawable's masks is ignored. For example, a drawable
		/// "+selected,-pressed" matches a set state with Plus=Selected|Hover, but fails against
		/// Plus=Selected|Pressed. The set state's MinusState is never consulted.
		/// </summary>
		public static bool Match(WidgetState drawablestate, WidgetState setstate)
		{
			// Does not match, if the current state is not contained in the set state
			if ((drawablestate.PlusState & Selected) != 0 && (setstate.PlusState & Selected) == 0) return false;
			if ((drawablestate.MinusState & Selected) != 0 && (setstate.PlusState & Selected) != 0) return false;
			if ((drawablestate.PlusState & Selected2) != 0 && (setstate.PlusState & Selected2) == 0) return false;
			if ((drawablestate.MinusState & Selected2) != 0 && (setstate.PlusState & Selected2) != 0) return false;
			if ((drawablestate.PlusState & Marked) != 0 && (setstate.PlusState & Marked) == 0) return false;
			if ((drawablestate.MinusState & Marked) != 0 && (setstate.PlusState & Marked) != 0) return false;
			if ((drawablestate.PlusState & Checked) != 0 && (setstate.PlusState & Checked) == 0) return false;
			if ((drawablestate.MinusState & Checked) != 0 && (setstate.PlusState & Checked) != 0) return false;
			if ((drawablestate.PlusState & Hover) != 0 && (setstate.PlusState & Hover) == 0) return false;
			if ((drawablestate.MinusState & Hover) != 0 && (setstate.PlusState & Hover) != 0) return false;
			if ((drawablestate.PlusState & Pressed) != 0 && (setstate.PlusState & Pressed) == 0) return false;
			if ((drawablestate.MinusState & Pressed) != 0 && (setstate.PlusState & Pressed) != 0) return false;
			if ((drawablestate.PlusState & Insensitive) != 0 && (setstate.PlusState & Insensitive) == 0) return false;
			if ((drawablestate.MinusState & Insensitive) != 0 && (setstate.PlusState & Insensitive) != 0) return false;
			if ((drawablestate.PlusState & LongPressed) != 0 && (setstate.PlusState & LongPressed) == 0) return false;
			if ((drawablestate.MinusState & LongPressed) != 0 && (setstate.PlusState & LongPressed) != 0) return false;

			return true;
		}
		
		/// <summary>
		/// Tokens are matched case-insensitively and are not trimmed, so "selected, hover" throws
		/// on " hover". A null value leaves both masks zero.
		/// </summary>
		public void Set(string val, bool support_negative)
		{
			PlusState = 0;
			MinusState = 0;
			if (val != null)
			foreach (var stateone in val.Split(','))
			{
				// A matched signed token continues straight to the next token. Any other token
				// falls through to the unsigned switch, where a signed token throws, so signed
				// forms are rejected unless support_negative is true.
				if (support_negative)
				switch (stateone.ToLower())
				{
					case "-selected": MinusState |= Selected; continue;
					case "-selected2": MinusState |= Selected2; continue;
					case "-marked": MinusState |= Marked; continue;
					case "-checked": MinusState |= Checked; continue;
					case "-hover": MinusState |= Hover; continue;
					case "-pressed": MinusState |= Pressed; continue;
					case "-longpressed": MinusState |= LongPressed; continue;
					case "-insensitive": MinusState |= Insensitive; continue;
					case "+selected": PlusState |= Selected; continue;
					case "+selected2": PlusState |= Selected2; continue;
					case "+marked": PlusState |= Marked; continue;
					case "+checked": PlusState |= Checked; continue;
					case "+hover": PlusState |= Hover; continue;
					case "+pressed": PlusState |= Pressed; continue;
					case "+longpressed": PlusState |= LongPressed; continue;
					case "+insensitive": PlusState |= Insensitive; continue;
				}
				switch (stateone.ToLower())
				{
					case "selected": PlusState |= Selected; break;
					case "selected2": PlusState |= Selected2; break;
					case "marked": PlusState |= Marked; break;
					case "checked": PlusState |= Checked; break;
					case "hover": PlusState |= Hover; break;
					case "pressed": PlusState |= Pressed; break;
					case "longpressed": PlusState |= LongPressed; break;
					case "insensitive": PlusState |= Insensitive; break;
					// Flags parsed before the bad token stay set, because the masks are updated in
					// place.
					default: throw new Exception("invalid widget state specified: " + stateone);
				}
			}
		}

		/// <summary>
		/// When s has several bits, any one of them set in PlusState is enough.
		/// </summary>
		public bool ContainsPlus(int s)
		{
			return (PlusState & s) != 0;
		}

		/// <summary>
		/// A false value ORs into MinusState and leaves PlusState untouched, so Set(Hover,true)
		/// followed by Set(Hover,false) leaves Hover in both masks.
		/// </summary>
		public void Set(int state, bool value)
		{
			if (value) PlusState |= state;
			else MinusState |= state;
		}

		/// <summary>
		/// Clears the bits from PlusState by default, or from MinusState when value is false.
		/// </summary>
		public void Unset(int state, bool value = true)
		{
			if (value) PlusState &= ~state;
			else MinusState &= ~state;
		}

		public void Clear()
		{
			PlusState = 0;
			MinusState = 0;
		}
	}
}
