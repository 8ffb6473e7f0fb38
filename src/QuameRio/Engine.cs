using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Base;
using Zendazo;
using Zendazo.Runtime;

namespace QuameRio
{
	/// <summary>
	/// The UI engine: owns the device target and the window, the render tree's root, the timers and
	/// the queues of dirty objects, dirty widgets and top-level windows to lay out. One Update pass
	/// brings bound objects and widgets up to date and lays out the windows that asked for it.
	/// </summary>
	public class Engine
	{
		readonly DeviceTarget _dt;
		readonly Window _window;
		readonly List<IUpdatable> _dirtyobjects = new List<IUpdatable>();
		readonly List<Widget> _dirtywidgets = new List<Widget>();
		readonly List<WindowWidget> _dirtytopwidgets = new List<WindowWidget>();
		readonly List<WindowWidget> _toplevels = new List<WindowWidget>();
		readonly HashSet<Widget> _seenactionwidgets = new HashSet<Widget>();
		readonly Dictionary<string, TextFont> _fonts = new Dictionary<string, TextFont>();
		Caltevia.FontSource _fontsource;

		public Engine(DeviceTarget dt, Window window)
		{
			_dt = dt;
			_window = window;
			Timers = new Timers();
			RootRenNode = new RenNode(null);
			DynamicImageLoader = new DynamicImageLoader(this);
			FontEngine = new Caltevia.Engine(ScaleFactor);
			GlyphTextureCache = new GlyphTextureCache(this);
		}

		public DeviceTarget DeviceTarget { get { return _dt; } }
		public Window Window { get { return _window; } }
		public Timers Timers { get; }
		public RenNode RootRenNode { get; }
		public DynamicImageLoader DynamicImageLoader { get; }

		/// <summary>Lays text out and shapes it, at the window's scale.</summary>
		public Caltevia.Engine FontEngine { get; }

		/// <summary>The glyphs of laid-out text, rendered into font textures.</summary>
		public GlyphTextureCache GlyphTextureCache { get; }

		/// <summary>Where fonts come from: the Noto fonts among the resources, unless set.</summary>
		public Caltevia.FontSource FontSource
		{
			get { return _fontsource ??= new Caltevia.NotoFontSource(FontEngine); }
			set { _fontsource = value; }
		}

		/// <summary>Registers a font the markup defines, under its name.</summary>
		public void AddFontDefinition(TextFont font)
		{
			_fonts[font.Name] = font;
		}

		/// <summary>The font defined under that name, or null.</summary>
		public TextFont GetFont(string name)
		{
			return name != null && _fonts.TryGetValue(name, out var font) ? font : null;
		}

		public bool TryGetFont(string name, out TextFont font)
		{
			font = GetFont(name);
			return font != null;
		}
		public BrooContext ScriptContext { get; set; }

		/// <summary>
		/// The script host of the native web views; it tells widgets above them when a layer is
		/// shown or hidden.
		/// </summary>
		public WebView.WebViewHost WebViewHost { get; } = new WebView.WebViewHost();

		/// <summary>The "ui" script object, set when the loader creates it.</summary>
		public UiScriptObject UI { get; set; }
		public bool RenderTrace { get; set; }
		public bool LayoutTrace { get; set; }

		/// <summary>Set when the render tree changed in a way that needs a new frame.</summary>
		public bool ForceUpdate { get; set; }

		public bool TooltipsEnabledGlobally { get; set; } = true;

		/// <summary>Key name of the language the UI was loaded in; the program sets it at start.</summary>
		public static Func<string> GetDefaultLanguage;

		/// <summary>Stores a language's key name as the one the next start loads.</summary>
		public static Action<string> SaveDefaultLanguage;

		List<Zalsabex.Language> _languages;
		Zalsabex.Language _currentlanguage;

		/// <summary>
		/// The UI languages on offer: one per UI project in the resource paths ("ui.broox" is
		/// "american", "ui_german.broox" is "german"), and always the one the UI was loaded in.
		/// </summary>
		public IList<Zalsabex.Language> Languages
		{
			get { return _languages ??= FindLanguages(); }
		}

		/// <summary>The UI's language; text is shaped for its tag.</summary>
		public Zalsabex.Language CurrentLanguage
		{
			get
			{
				if (_currentlanguage == null) {
					var key = GetDefaultLanguage?.Invoke() ?? "american";
					_currentlanguage = Languages.FirstOrDefault(l => l.KeyName == key);
					FontEngine.DefaultLanguageTag = _currentlanguage?.Tag;
				}
				return _currentlanguage;
			}
			set
			{
				_currentlanguage = value;
				FontEngine.DefaultLanguageTag = value?.Tag;
			}
		}

		List<Zalsabex.Language> FindLanguages()
		{
			var keys = new List<string>();
			foreach (var dir in Zalsabex.AppEnvironment.ResourceSearchPaths ?? new string[0]) {
				if (!Directory.Exists(dir))
					continue;
				foreach (var f in Directory.GetFiles(dir, "ui*.broox*")) {
					var name = Path.GetFileName(f);
					name = name.Substring(0, name.IndexOf(".broox", StringComparison.Ordinal));
					var key = name == "ui" ? "american" : name.StartsWith("ui_", StringComparison.Ordinal) ? name.Substring(3) : null;
					if (key != null && !keys.Contains(key))
						keys.Add(key);
				}
			}
			var current = GetDefaultLanguage?.Invoke() ?? "american";
			if (!keys.Contains(current))
				keys.Add(current);
			return keys.Select(MakeLanguage).ToList();
		}

		/// <summary>A language from its key name, an English language name ("american" is US English).</summary>
		static Zalsabex.Language MakeLanguage(string key)
		{
			var culture = key == "american" || key == "english" ? CultureInfo.GetCultureInfo(key == "american" ? "en-US" : "en-GB")
				: CultureInfo.GetCultures(CultureTypes.NeutralCultures).FirstOrDefault(c => string.Equals(c.EnglishName, key, StringComparison.OrdinalIgnoreCase));
			return new Zalsabex.Language {
				KeyName = key,
				Tag = culture != null ? culture.TwoLetterISOLanguageName : key,
				DisplayName = culture != null ? culture.EnglishName : key,
				DisplayNativeName = culture != null ? culture.NativeName : key,
			};
		}

		/// <summary>The user's font size choice ("default", "large", "verylarge"), applied to text.</summary>
		public string FontScaleUserPreference
		{
			get { return FontEngine.FontScaleUserPreference; }
			set { FontEngine.FontScaleUserPreference = value; }
		}

		/// <summary>Whether a shift key is held, as the window's input last reported.</summary>
		public bool IsShiftPressed { get; set; }

		/// <summary>The pointer's position in engine units, null while it is outside the window.</summary>
		public PointF? CurrentMousePosition
		{
			get { return _currentmouseposition; }
			set { _currentmouseposition = value; _lastinputms = Environment.TickCount64; }
		}
		PointF? _currentmouseposition;
		long _lastinputms = Environment.TickCount64;

		/// <summary>Milliseconds since the window's input last reported the pointer.</summary>
		public long IdleTimeMilliseconds { get { return Environment.TickCount64 - _lastinputms; } }

		/// <summary>Raised after the window's scale factor changed; text and lists lay out again.</summary>
		public event Action ScaleFactorChanged;

		public void OnScaleFactorChanged()
		{
			LastGlobalRelayoutMs = Environment.TickCount64;
			FontEngine.DisplayScale = ScaleFactor;
			ScaleFactorChanged?.Invoke();
			foreach (var w in _toplevels.ToArray())
				w.RequestLayout();
		}

		/// <summary>Whether a popup window is showing.</summary>
		public bool IsPopupShown()
		{
			foreach (var w in _toplevels)
				if (w is PopupWidget && w.ReallyVisible)
					return true;
			return false;
		}

		/// <summary>Counts layout passes; a pass starts with each window's DoLayout.</summary>
		public long LayoutPass { get; private set; }

		/// <summary>Tick time (ms) of the last relayout of every window, e.g. after a scale change.</summary>
		public long LastGlobalRelayoutMs { get; private set; }

		public void StartLayoutPass()
		{
			LayoutPass++;
		}

		/// <summary>Device pixels per engine unit, from the window.</summary>
		public float ScaleFactor { get { return _window != null ? _window.ScaleFactor : 1f; } }

		public float GridFitClosest(float v)
		{
			var sf = ScaleFactor;
			return (float)Math.Round(v * sf, MidpointRounding.AwayFromZero) / sf;
		}

		public float GridFitDown(float v)
		{
			var sf = ScaleFactor;
			return (float)Math.Floor(v * sf) / sf;
		}

		public float GridFitUp(float v)
		{
			var sf = ScaleFactor;
			return (float)Math.Ceiling(v * sf) / sf;
		}

		/// <summary>Engine units to whole device pixels (rounded).</summary>
		public int ConvertToPixels(float v)
		{
			return (int)Math.Round(v * ScaleFactor, MidpointRounding.AwayFromZero);
		}

		/// <summary>Compares two values on the device pixel grid: -1, 0 or 1.</summary>
		public int GridCompare(float a, float b)
		{
			return ConvertToPixels(a).CompareTo(ConvertToPixels(b));
		}

		public float ConvertFromPixels(float v)
		{
			return v / ScaleFactor;
		}

		public void AddDirtyObject(IUpdatable o)
		{
			_dirtyobjects.Add(o);
		}

		public void AddDirtyWidget(Widget w)
		{
			_dirtywidgets.Add(w);
		}

		public void AddDirtyTopWidget(WindowWidget w)
		{
			if (!_dirtytopwidgets.Contains(w))
				_dirtytopwidgets.Add(w);
		}

		/// <summary>Puts the window at the top of the top-level list (last is topmost).</summary>
		public void AddTopLevel(WindowWidget w)
		{
			_toplevels.Remove(w);
			_toplevels.Add(w);
			ForceUpdate = true;
		}

		public void RemoveTopLevel(WindowWidget w)
		{
			if (_toplevels.Remove(w))
				ForceUpdate = true;
		}

		public IEnumerable<WindowWidget> GetAllToplevelWidgets()
		{
			return _toplevels.ToArray();
		}

		public void AddSeenActionWidget(Widget w)
		{
			_seenactionwidgets.Add(w);
		}

		public void RemoveSeenActionWidget(Widget w)
		{
			_seenactionwidgets.Remove(w);
		}

		/// <summary>
		/// One engine pass: due timers, then the dirty objects and widgets (whose updates may queue
		/// more), then the layout of every window that asked for one. Returns whether anything
		/// changed, so the caller knows a frame is needed.
		/// </summary>
		public bool Update()
		{
			var changed = Timers.Run();
			while (_dirtyobjects.Count > 0 || _dirtywidgets.Count > 0) {
				var objs = _dirtyobjects.ToArray();
				_dirtyobjects.Clear();
				foreach (var o in objs)
					changed |= o.Update();
				var widgets = _dirtywidgets.ToArray();
				_dirtywidgets.Clear();
				foreach (var w in widgets)
					changed |= w.Update();
			}
			if (_dirtytopwidgets.Count > 0) {
				var tops = _dirtytopwidgets.ToArray();
				_dirtytopwidgets.Clear();
				foreach (var w in tops)
					w.DoLayout();
				changed = true;
			}
			if (ForceUpdate) {
				ForceUpdate = false;
				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// The UI thread's loop for the rest of the UI's life (closing the window ends the process):
		/// it handles the window's events and, at each frame the window grants, runs what was
		/// posted and the frame calls, then the engine's pass, and shows a new frame when anything
		/// changed. No file draws a frame's batches yet.
		/// </summary>
		public void GuiMainLoop()
		{
			_window.ObtainUiThreadScheduling();
			while (true) {
				_window.DrainEventLoopOrWait(0);
				if (!_window.ReadyForFrame())
					continue;
				var ran = _dt.BeginFrame(_window.GetFrameTimestamp());
				if (Update() || ran) {
					RenderHelper.BatchNodes(_dt, RootRenNode);
					_window.SwapBuffers();
				}
			}
		}

		/// <summary>The live web view surfaces of singleton integrations, one per registry entry.</summary>
		public WebView.SingletonWebViewIntegrationStore WebViewSingletons { get; } = new WebView.SingletonWebViewIntegrationStore();

		/// <summary>The top-level windows, bottom first.</summary>
		public List<WindowWidget> GetWindows()
		{
			return new List<WindowWidget>(_toplevels);
		}

		/// <summary>Runs the engine's pass (timers, dirty objects and widgets, window layout) until
		/// nothing more changes, so positions read right after it are settled. Used between the
		/// steps of a synthesized gesture, inside the main loop's drain.</summary>
		public void PumpLayoutInsideDrain()
		{
			for (int i = 0; i < 8 && Update(); i++) {
			}
		}

		/// <summary>Marks that the render tree needs a new frame, so the window draws on its next tick.</summary>
		public void ForceRender()
		{
			ForceUpdate = true;
		}

		// ---- synthesized pointer input: the same widget calls real pointer input makes ----

		readonly List<Widget> _hovered = new List<Widget>();
		List<Widget> _pressed;
		bool _dragcancelrequested;

		/// <summary>True while a press (a synthesized drag's) holds the pointer.</summary>
		public bool IsPointerHeld { get { return _pressed != null; } }

		HitList HitAt(float x, float y)
		{
			return RenderHelper.HitTest(RootRenNode, x, y, HitFlags.None);
		}

		/// <summary>Moves the pointer to (x, y): the widgets under it are entered, those it left
		/// are left. False while a press holds the pointer.</summary>
		public bool SynthesizeHover(float x, float y)
		{
			if (IsPointerHeld)
				return false;
			CurrentMousePosition = new PointF(x, y);
			var now = new List<Widget>();
			foreach (var hit in HitAt(x, y))
				now.Add(hit.Widget);
			SetHovered(now);
			return true;
		}

		/// <summary>Takes the pointer off every widget. False while a press holds the pointer.</summary>
		public bool SynthesizeUnhover()
		{
			if (IsPointerHeld)
				return false;
			CurrentMousePosition = null;
			SetHovered(new List<Widget>());
			return true;
		}

		void SetHovered(List<Widget> now)
		{
			foreach (var w in _hovered.ToArray())
				if (!now.Contains(w)) {
					w.Hovered = false;
					w.MouseLeave();
				}
			foreach (var w in now)
				if (!_hovered.Contains(w)) {
					w.Hovered = true;
					w.MouseEnter();
				}
			_hovered.Clear();
			_hovered.AddRange(now);
		}

		/// <summary>Presses at (x, y): the widgets under the point, topmost first, get the touch
		/// start until one blocks it. False when the pointer is held or nothing is under the point.</summary>
		public bool SynthesizeDragPress(bool shifted, float x, float y)
		{
			if (IsPointerHeld)
				return false;
			_dragcancelrequested = false;
			CurrentMousePosition = new PointF(x, y);
			var hits = HitAt(x, y);
			if (hits.Count == 0)
				return false;
			var ev = new TouchStartEvent { Shifted = shifted, X = x, Y = y, Hits = hits };
			var pressed = new List<Widget>();
			_pressed = pressed;
			foreach (var hit in hits) {
				var w = hit.Widget;
				// A widget that takes the press over (a long press) cancels the ones below it.
				var below = pressed.ToArray();
				w.TouchStart(ev, () => { foreach (var c in below) c.TouchCancel(); });
				pressed.Add(w);
				if (ev.Block)
					break;
			}
			return true;
		}

		/// <summary>Moves the held press to (x, y). False when no press is held or a cancel was asked for.</summary>
		public bool SynthesizeDragMove(bool shifted, float x, float y)
		{
			if (!IsPointerHeld)
				return false;
			if (_dragcancelrequested) {
				CancelSynthesizedDrag();
				return false;
			}
			CurrentMousePosition = new PointF(x, y);
			var ev = new TouchMoveEvent { Shifted = shifted, X = x, Y = y, Hits = HitAt(x, y) };
			var pressed = _pressed.ToArray();
			for (int i = 0; i < pressed.Length; i++) {
				var below = pressed.Take(i).ToArray();
				pressed[i].TouchMove(ev, () => { foreach (var c in below) c.TouchCancel(); });
				if (ev.Block)
					break;
			}
			return true;
		}

		/// <summary>Releases the held press at (x, y). False when no press is held or a cancel was asked for.</summary>
		public bool SynthesizeDragRelease(bool shifted, float x, float y)
		{
			if (!IsPointerHeld)
				return false;
			if (_dragcancelrequested) {
				CancelSynthesizedDrag();
				return false;
			}
			CurrentMousePosition = new PointF(x, y);
			var ev = new TouchDoneEvent { Shifted = shifted, X = x, Y = y, Hits = HitAt(x, y) };
			var pressed = _pressed;
			_pressed = null;
			foreach (var w in pressed) {
				w.TouchDone(ev);
				if (ev.Block)
					break;
			}
			return true;
		}

		/// <summary>A whole drag in one go: press, <paramref name="steps"/> moves along the line, release.</summary>
		public bool SynthesizeDrag(bool shifted, float fromx, float fromy, float tox, float toy, int steps)
		{
			if (!SynthesizeDragPress(shifted, fromx, fromy)) {
				CancelSynthesizedDrag();
				return false;
			}
			steps = Math.Max(1, steps);
			for (int i = 1; i <= steps; i++) {
				float t = (float)i / steps;
				if (!SynthesizeDragMove(shifted, fromx + (tox - fromx) * t, fromy + (toy - fromy) * t))
					return false;
			}
			return SynthesizeDragRelease(shifted, tox, toy);
		}

		/// <summary>Cancels the held press: the pressed widgets are told, nothing is released.</summary>
		public void CancelSynthesizedDrag()
		{
			_dragcancelrequested = false;
			var pressed = _pressed;
			_pressed = null;
			if (pressed != null)
				foreach (var w in pressed)
					w.TouchCancel();
		}

		/// <summary>Asks for the held press to be cancelled at its next step.</summary>
		public void RequestSynthesizedDragCancel()
		{
			_dragcancelrequested = true;
		}
	}
}
