/*
 * Renders a page as a tree of items that is stepped until it stops changing and then flushed to a
 * multipart sink. Step returns the item that replaces the receiver, the same reference when
 * nothing changed; Flush sends what is ready and returns true once the item is finished. A Builder
 * becomes a RunningBuilder that posts an async build to a captured calling thread, and the task's
 * continuation calls Page.Step again so the tree can swap in the built item. Page owns the loop:
 * Render starts it, fragments go out through Page.Send, and the render task completes when the
 * root Group flushes fully or fails on abort.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Base;
using Eldelin;
using Zalsabex;
using Eldelin.Broker.Mobile;

namespace Zalsabex.Broker.Mobile {

	// Builder - interface for building pages. Allows implementing iterators.
	public class PageAbortedException : PageException { }
	public class PageCanceledException : PageException { }
	public class PageException : Exception {
		public PageException () { }
		public PageException (Exception inner) : base ("PageException", inner) {}
	}

	public abstract class PageItem {
		public PageItem (Priority? priority = null)
		{
			Priority = priority ?? Priority.Default;
		}

		/// <summary>
		/// Returns the item to stand in this one's place; Group and Page compare the result by
		/// reference, so returning this means no progress.
		/// </summary>
		public abstract PageItem Step (StepContext stepcx);
		/// <summary>
		/// False keeps the page waiting, because Page only completes when the root's Flush returns
		/// true; items with nothing to send override this, as Skip does.
		/// </summary>
		public virtual Task<bool> Flush (StepContext stepcx)
		{
			return Task.FromResult (false);
		}

		public Priority Priority { get; private set; }

		public override string ToString ()
		{
			return $"PageItem[type=${GetType().FullName}]";
		}
	}

	/// <summary>
	/// Stands in for a Builder whose build task is running; Step keeps returning this until the
	/// task's continuation stores a value or an error.
	/// </summary>
	class RunningBuilder : PageItem {

		private StepContext _stepcx;
		private PageItem _value;
		private PageException _error;
		private OnErrorFunction _onerror;

		public RunningBuilder (CallingThread cx, BuildFunction build, StepContext stepcx, OnErrorFunction onerror = null, Priority? priority = null) : base (priority)
		{
			_stepcx = stepcx;
			_onerror = onerror;

			// The build runs on the thread captured by Builder; the continuation records the
			// outcome and calls _stepcx.Step, so the page loop runs again and this item's Step can
			// hand over the result.
			cx.Post (() => {
				build ().ContinueWith (task => {
					switch (task.Status){
					case TaskStatus.RanToCompletion:
						_value = task.Result;
						break;
					case TaskStatus.Canceled:
						_error = new PageCanceledException ();
						break;
					case TaskStatus.Faulted:
						_error = new PageException(task.Exception);
						break;
					default:
						throw new InvalidOperationException($"Unexpected task status in RunningBuilder: {task.Status}");
					}
					_stepcx.Step ();
				});
			});
		}

		public override PageItem Step (StepContext stepcx)
		{
			// Errors win over values: the onerror callback runs, the context is aborted, and Page
			// sees IsAborted right after this Step and ends the render with the error.
			if (_error != null)
			{
				_onerror?.Invoke (_error);
				stepcx.Abort (_error);
				return this;
			}

			// Still null while the task runs; returning this lets the page settle and flush, and
			// since this class keeps the default Flush of false, the page waits for the
			// continuation's Step.
			if (_value != null)
				return _value;

			return this;
		}

		public override string ToString ()
		{
			return $"RunningBuilder[Priority={Priority}]";
		}

	}

	public class Builder : PageItem {

		private BuildFunction _build;
		private CallingThread _cx;
		private OnErrorFunction _onerror;

		public Builder (BuildFunction build, OnErrorFunction onerror = null, Priority? priority = null) : base (priority)
		{
			_build = build;
			_onerror = onerror;
			// Captured at construction, so the build is later posted to the thread that created
			// the builder, not to the one stepping the page.
			_cx = CallingThread.Current;
		}

		public override PageItem Step (StepContext stepcx)
		{
			// A new RunningBuilder starts the build; the parent replaces this Builder with it, so
			// later steps reach the running one and the build starts once.
			return new RunningBuilder (_cx, _build, stepcx, _onerror, Priority);
		}

		public override string ToString ()
		{
			return $"Builder[Priority={Priority}]";
		}

	}

	// Image - raw data work
	public class Image : PageItem {

		private string _url;

		private Image (string url, Priority? priority = null) : base(priority)
		{
			_url = url;
		}

		public override PageItem Step (StepContext stepcx)
		{
			// The download runs as a Builder: a 200 response becomes an image Fragment with the
			// URL and content type as headers, while other statuses and exceptions yield Skip, so
			// a missing image never aborts the page.
			return new Builder (async () => {
				try {
					var did = new EasyHttp.Params {
						Url = _url,
					};
					using (var hres = await EasyHttp.GetAsync(did, CancellationToken.None)) {
						if (hres.StatusCode == 200) {
							var d = new Dictionary<string, string>{
									{"X-Torvolix-Image-Url", _url},
									{"Content-Type", hres.Headers["Content-Type"]},
								};
							var byteBuffer = await hres.GetByteBufferAsync(CancellationToken.None);
							return (PageItem)new Fragment("image", byteBuffer, d, null, Priority);
						} else
							return new Skip ();
					}
				} catch (Exception x) {
					Log.WriteWarning ("[mobile/page] while loading image: "+x.ToString ());
					return new Skip ();
				}
			}, null, Priority);
		}

		public override string ToString ()
		{
			return $"Image[url={_url},priority={Priority}]";
		}

	}

	// Terminals - Skip, Abort and Fragment

	public class Skip : PageItem {
		public Skip () : base()
		{
		}

		public override Task<bool> Flush (StepContext stepcx)
		{
			return Task.FromResult (true);
		}

		public override PageItem Step (StepContext stepcx)
		{
			return this;
		}

		public override string ToString ()
		{
			return "Skip";
		}
	}

	public class Abort : PageItem {
		public Abort () : base()
		{
		}

		/// <summary>
		/// Aborts the whole page with PageAbortedException; Page checks IsAborted after the root
		/// Step and fails the render.
		/// </summary>
		public override PageItem Step (StepContext stepcx)
		{
			stepcx.Abort (new PageAbortedException ());
			return this;
		}

		public override string ToString ()
		{
			return "Abort";
		}
	}

	public class Fragment : PageItem {

		internal object _data;
		internal IDictionary<string, string> _headers;
		internal string _type;
		private string _id;
		internal JDictionary _logInfo;
		private bool _sent;
		private bool _sending;

		public Fragment (string type, object data, IDictionary<string, string> headers = null, string id = null, Priority? priority = null, JDictionary logInfo = null) : base (priority)
		{
			_type = type;
			_data = data;
			_id = id;

			// Headers are copied into a new dictionary, so the caller's dictionary is left alone;
			// the type and id headers set next overwrite any caller values of the same name.
			_headers = new Dictionary<string, string> ();
			if (headers != null)
				foreach (var kv in headers)
					_headers [kv.Key] = kv.Value;

			_headers ["X-Torvolix-Fragment-Type"] = type;
			if (id != null)
				_headers ["X-Torvolix-Fragment-Id"] = id;
			_logInfo = logInfo;
		}

		public override PageItem Step (StepContext stepcx)
		{
			return this;
		}

		public override async Task<bool> Flush (StepContext stepcx)
		{
			// A fragment is sent once: a later Flush reports done, and a Flush arriving while the
			// send is still awaited returns false instead of sending again.
			if (_sent)
				return true;
			if (_sending)
				return false;

			_sending = true;
			await stepcx.Send(this);
			_sent = true;
			_sending = false;
			// Asks Page to run one more Step pass after the current one returns.
			stepcx.QueueStep ();
			return true;
		}

		public override string ToString ()
		{
			var datastring = "";

			var headerss = new StringBuilder("{ ");
			bool first = true;
			foreach (var kv in _headers) {
				if (first)
					first = false;
				else
					headerss.Append(", ");
				headerss.Append(kv.Key + ": " + kv.Value);
			}
			headerss.Append('}');

			if (_data is string) {
				datastring = (string)_data;
			} else if (_data is byte[]) {
				var data = (byte[]) _data;
				datastring = Eldelin.Utils.ToXxd((byte[])_data, 0, Math.Min (1024, data.Length));
			} else if (_data is ByteBuffer) {
				var data = (ByteBuffer) _data;
				datastring = Eldelin.Utils.ToXxd(data.Data, 0, Math.Min (1024, data.Length));
			} else if (_data is System.IO.Stream) {
				datastring = "<" + _data.GetType().Name + ">";
			} else {
				datastring = "<invalidtype>";
			}
			return $"Fragment[type={_type}, headers={headerss}, data={datastring}]";
		}
	}

	public class Json : Fragment, System.Collections.IEnumerable {

		private JDictionary _json;

		/// <summary>
		/// The body goes out serialized on one line with Content-Type set to application/json;
		/// _json is kept so Add can grow it.
		/// </summary>
		public Json (string type, JDictionary data, IDictionary<string, string> headers = null, string id = null, Priority? priority = null) :
			base (type, data.ToOneLine(), headers.WithJsonHeader (), id, priority) {
			_json = data;
		}

		// Built with a collection initializer: each Add goes into the body.
		public Json (string type) : this (type, new JDictionary ()) {
		}

		public void Add (string key, object value)
		{
			_json.Add (key, value);
			_data = _json.ToOneLine ();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{
			return ((System.Collections.IEnumerable)_json).GetEnumerator ();
		}

	}

	// Empty - a section with nothing to show. The part goes out with no body under its own type,
	// so the client still gets the section's key; the result that left it empty is logged.
	public class Empty : Fragment {

		/// <summary>
		/// The log entry's result holds the status text or null; Report prints the fragment as
		/// EMPTY only when it is non-null.
		/// </summary>
		public Empty (string type, string profile = null, string label = null, Priority? priority = null, Result result = null) :
			base (type, new byte[0], null, null, priority, new JDictionary { { "result", result?.Status.ToString () } }) {
		}

	}

	// NotFound and ErrorFragment - the page's object is missing, or it failed to load. The id
	// of the object asked for travels in the fragment id; the status in the body.
	public class NotFound : Json {

		/// <summary>
		/// With no result the status defaults to NotFound; the fragment id is featuredid, or key
		/// when featuredid is null.
		/// </summary>
		public NotFound (string type, string profile = null, string featuredid = null, string key = null, Result result = null) :
			base (type, new JDictionary { { "status", (result?.Status ?? Status.NotFound).ToString () } }, null, featuredid ?? key) {
		}

	}

	public class ErrorFragment : Json {

		public ErrorFragment (string type, string profile = null, string featuredid = null, string key = null, Result result = null) :
			base (type, new JDictionary { { "status", result?.Status.ToString () }, { "errorText", result?.ErrorText } }, null, featuredid ?? key) {
		}

	}

    static class Extensions {
		public static IDictionary<string,string> WithJsonHeader (this IDictionary<string,string> headers) {
			if (headers == null)
				headers = new Dictionary<string, string> ();
			headers ["Content-Type"] = "application/json";
			return headers;
		}
	}

	public class Group : PageItem {
		List<PageItem> _items;

		public Group (IList<PageItem> items, Priority? priority = null) : base (priority)
		{
			_items = new List<PageItem> (items);
		}

		public Group (params PageItem[] items) : this ((IList<PageItem>) items)
		{
		}

		/// <summary>
		/// Steps children in order and rebuilds the group only when some child was replaced, so an
		/// unchanged group returns itself and the page loop stops rewriting.
		/// </summary>
		public override PageItem Step (StepContext stepcx)
		{
			var newitems = new List<PageItem> ();
			bool itemschanged = false;
			foreach (var item in _items) {
				var newitem = item.Step (stepcx);
				if (stepcx.IsAborted)
					return this;
				if (newitem != item)
					itemschanged = true;
				newitems.Add (newitem);
			}
			if (!itemschanged)
				return this;
			return new Group (newitems, Priority);
		}

		public override async Task<bool> Flush (StepContext stepcx)
		{
			if (_items.Count == 0)
				return true;

			// Bands flush in the order First, Default, Last, and a band that isn't fully flushed
			// stops the later ones: a pending First image holds back every Default fragment until
			// it is sent.
			if (!await FlushPriority (stepcx, Priority.First))
				return false;

			if (!await FlushPriority (stepcx, Priority.Default))
				return false;

			if (!await FlushPriority (stepcx, Priority.Last))
				return false;

			return true;
		}

		private async Task<bool> FlushPriority (StepContext stepcx, Priority priority) {
			var allitemsflushed = true;
			// Every item of the band is flushed even after one returns false; &= keeps the band
			// unfinished if any item was.
			foreach (var item in _items.Where (x => x.Priority == priority)) {
				var itemflushed = await item.Flush (stepcx);
				allitemsflushed &= itemflushed;
			}
			return allitemsflushed;
		}

		public override string ToString ()
		{
			return "Group[" + String.Join (", ", _items.Select (x => x.ToString ())) + "]";
		}
	}

	// Page
	public class Page : StepContext {
		// internal
		private const int MaxIterations = 5000;
		private PageItem _item;
		private bool _isaborted;
		private PageException _error;
		enum PageState {
			Idle,
			Rendering,
			Done
		};
		private bool _hasresolved;
		private JDictionary _loginfo;
		private PageState _state;
		private IMultipartRelatedSink _sink;
		private TaskCompletionSource<PageStatus> _rendertcs;
		private Action _onDone;
		private bool _isstepqueued;

		public Page (string pageTitle, IList<PageItem> items, Action onDone = null)
		{
			_loginfo = new JDictionary {
				{ "pageTitle", pageTitle },
				{ "requestedAt", DateTime.UtcNow },
				{ "fragments", new JDictionary () },
			};

			_item = new Group (items);
			_onDone = onDone;
		}

		public Page (string pageTitle, params PageItem[] items) : this (pageTitle, (IList<PageItem>) items)
		{
		}

		#region StepContext

		static Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger ("mobile/page", "roonmobiledebug");

		public bool IsAborted { get { return _isaborted; } }
		public PageException Error { get { return _error; } }

		public Task<PageStatus> Render (IMultipartRelatedSink sink)
		{
			if (_state == PageState.Done)
				throw new InvalidOperationException ("can't render a page multiple times");
			if (_state == PageState.Rendering)
				throw new InvalidOperationException ("page is already being rendered");

			// Render only starts the loop; the task it returns is completed by Step on success, or
			// faulted on abort or exception.
			_state = PageState.Rendering;
			_sink = sink;
			_rendertcs = new TaskCompletionSource<PageStatus> ();

			Step ();

			return _rendertcs.Task;
		}
			
		public Task Send (Fragment fragment)
		{
			// Page-type fragments always get a log entry, even when built without logInfo, so
			// Report lists them.
			if (fragment._type.StartsWith("page.", StringComparison.Ordinal) && fragment._logInfo == null) {
				fragment._logInfo = new JDictionary ();
			}
			_sink.Send (fragment._headers, fragment._data, fragment._logInfo);

			if (fragment._logInfo != null) {
				// The fragment type is the key, so a later fragment of the same type logged here
				// replaces the earlier entry.
				fragment._logInfo.Add ("resolvedAt", DateTime.UtcNow);
				((JDictionary)_loginfo["fragments"])[fragment._type] = fragment._logInfo;
			}

			return Task.FromResult(true);
		}
		#endregion

		public void Cleanup ()
		{
			_state = PageState.Done;
			Report ();

			_onDone?.Invoke ();
		}

		// Complete early because of an error
		public void Abort (PageException error)
		{
			_isaborted = true;
			_error = error;
		}

		public void QueueStep ()
		{
			_isstepqueued = true;
		}

		public async void Step ()
		{
			// A stray completion function after the page has completed, ignore
			if (_state != PageState.Rendering)
				return;

			void ivf (PageException e) {
				_sink.Close ();
				_rendertcs.TrySetException (e);
			}

			try {
				int remaining = 0;
				// Each pass steps the root; a changed root is taken and stepped again, counting
				// toward MaxIterations, while a root that returns itself is flushed.
				while (remaining != MaxIterations) {
					var itemStep = _item.Step (this);
					if (_isaborted) {
						Cleanup ();
						ivf (_error);
						return;
					}
					if (itemStep != _item) {
						_item = itemStep;
						remaining++;
						continue;
					}
					// True from the root's Flush ends the page: Cleanup logs and runs onDone, then
					// the sink closes and the task completes. False leaves the page waiting for a
					// builder continuation to call Step.
					if (await _item.Flush (this)) {
						Cleanup ();
						if (!_hasresolved) {
							_hasresolved = true;
							_sink.Close ();
							_rendertcs.TrySetResult(PageStatus.Completed);
						}
					}
					// A fragment sent during this flush queued another pass; it runs now, and if
					// Cleanup has already set Done it returns at once.
					if (_isstepqueued) {
						_isstepqueued = false;
						Step();
					}
					return;
				}
				// Over 5000 rewrites in one call means the tree never settled; the throw is caught
				// below and fails the render.
				Log.WriteCritical ($"failed to converge\n{_item}");
				throw new Exception($"failed to converge after {remaining} iterations");
			} catch (Exception x) {
				Cleanup ();
				_onDone?.Invoke ();
				ivf (new PageException (x));
			}
		}

		public void Report ()
		{
			Log.WriteInfo ($"Received request for {_loginfo["pageTitle"]} at {_loginfo["requestedAt"]}");
			// Each fragment's log entry prints as EMPTY when it carries a result, otherwise with
			// its sizeBytes value.
			if (_loginfo.TryGetValue("fragments", out var fragments)) {
				Log.WriteInfo ("Fragments:");
				// NOTE - This enumeration is necessary because TryGetValue casting is fundamentally broken in some way.
				foreach (var kv in ((JDictionary)fragments).Clone()) {
					var name = kv.Key;
					var frag = (JDictionary) kv.Value;
					if (frag.TryGetValue ("result", out var result) && result != null) {
						Log.WriteInfo ($"    {name}: EMPTY fragment sent at {frag["resolvedAt"]} UTC with status {frag["result"]} ");
					} else {
						Log.WriteInfo ($"    {name}: fragment sent at {frag["resolvedAt"]} UTC with {frag["sizeBytes"]} bytes");
					}
				}
			}

			if (_isaborted)
				Log.WriteInfo ($"Page request for {_loginfo["pageTitle"]} aborted due to error: {_error.Message}");
		}
	}
}
