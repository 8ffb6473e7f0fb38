using System;
using Zendazo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Samples;

/// <summary>
/// The cart sample integration: a web page bound to a <see cref="CartState"/>, with one
/// page-callable method that adds a line to the cart.
/// </summary>
[WebViewIntegration("cart", Cardinality = WebViewIntegrationCardinality.Single)]
public class CartConnection : WebViewConnection<CartState>
{
	/// <summary>
	/// Demo page. A WebAudio 'song' makes suspend/close/resume and stopPlayback audible; the
	/// buttons add items and request a full state resync.
	/// </summary>
	public const string DemoHtml = """
		<!DOCTYPE html>
		<html><head><meta name='viewport' content='width=device-width, initial-scale=1'></head>
		<body style='font-family:-apple-system,sans-serif;background:#0f1420;color:#e6ebf2;padding:18px;margin:0'>
		  <h2 style='margin:0 0 4px'>Zalsabex WebView — Reactive PoC</h2>
		  <div id='play' style='color:#8fd6a8;font-family:monospace;font-size:12px'>window.zalsabex active</div>
		  <div style='margin:12px 0'>
		    <button id='btnPlay' style='font-size:15px;padding:8px 14px'>&#9654; Play</button>
		    <button id='btnStop' style='font-size:15px;padding:8px 14px'>&#9632; Stop</button>
		    <button id='btnAdd'  style='font-size:15px;padding:8px 14px'>&#43; Add item</button>
		    <button id='btnResync' style='font-size:15px;padding:8px 14px'>&#8635; Resync</button>
		  </div>
		  <div style='background:#0a0e17;border:1px solid #1e2636;border-radius:8px;padding:12px;margin:12px 0'>
		    <div style='font-size:12px;color:#8fb3ff;margin-bottom:6px'>Reactive cart (DAG delta &#183; derived total)</div>
		    <div id='cart' style='font-family:monospace;font-size:13px;color:#e6ebf2'>(empty)</div>
		    <div style='margin-top:8px;font-size:14px'>Total <b id='total' style='color:#8fd6a8'>$0.00</b>
		      <span id='lines' style='margin-left:12px;font-family:monospace;font-size:11px;color:#6f7a90'></span></div>
		  </div>
		  <pre id='log' style='background:#0a0e17;border:1px solid #1e2636;border-radius:8px;padding:12px;height:180px;overflow:auto;font-size:12px;color:#9fb3c8;white-space:pre-wrap'></pre>
		  <script>
		  (function(){
		    var logEl = document.getElementById('log');
		    function show(s){ logEl.textContent = s + '\n' + logEl.textContent; window.zalsabex.pageLog({line:s}); }

		    /* WebAudio 'song' so suspend/stopPlayback are audible. */
		    var ctx=null, osc=null, gain=null, sched=null, audioOn=false;
		    var NOTES=[262,330,392,523,392,330], DUR=0.32, ni=0, nt=0;
		    function ahead(){ if(!audioOn||!osc) return; while(nt < ctx.currentTime+6){ osc.frequency.setValueAtTime(NOTES[ni%NOTES.length], nt); ni++; nt+=DUR; } }
		    function aStart(){ if(audioOn) return; ctx=ctx||new (window.AudioContext||window.webkitAudioContext)(); if(ctx.state==='suspended') ctx.resume();
		      gain=ctx.createGain(); gain.gain.value=0.05; gain.connect(ctx.destination); osc=ctx.createOscillator(); osc.type='triangle'; osc.connect(gain); osc.start();
		      audioOn=true; ni=0; nt=ctx.currentTime+0.05; ahead(); sched=setInterval(ahead,1000); }
		    function aStop(){ if(!audioOn) return; clearInterval(sched); sched=null; try{osc.stop();osc.disconnect();gain.disconnect();}catch(e){} osc=null; audioOn=false; }

		    var isPlaying=true, isOpen=false, last=null;
		    function apply(){ var go=isOpen&&isPlaying; if(go)aStart(); else aStop();
		      document.getElementById('play').textContent='audio '+(go?'PLAYING':'silent')+'  ·  isOpen='+isOpen+' isPlaying='+isPlaying;
		      if(go!==last){ show('shouldPlay='+go); last=go; } }

		    /* The framework's shared runtime reconstructs the DAG delta; onStateChanged
		       delivers a full, structurally-shared cart root — the page just renders it. */
		    function renderCart(root){
		      var items=root.lines||[];   // a state collection IS an array (see WebViewRuntime)
		      document.getElementById('cart').innerHTML = items.length ? items.map(function(l){ return l.sku+'  &#215;'+l.qty; }).join('<br>') : '(empty)';
		      document.getElementById('total').textContent = '$'+(root.total!=null?Number(root.total).toFixed(2):'0.00');
		      document.getElementById('lines').textContent = items.length+' line(s)';
		      show('onStateChanged  total='+(root.total||0)+'  lines='+items.length);
		    }

		    document.getElementById('btnPlay').onclick=function(){ isPlaying=true; show('Play'); apply(); };
		    document.getElementById('btnStop').onclick=function(){ isPlaying=false; show('Stop'); apply(); };
		    var SKUS=['vinyl','cd','hi-res','tote'], addN=0;
		    document.getElementById('btnAdd').onclick=function(){ var sku=SKUS[addN++%SKUS.length]; show('addItem '+sku); window.zalsabex.addItem({sku:sku, qty:1}); };
		    document.getElementById('btnResync').onclick=function(){ show('requestFullState()'); window.zalsabex.requestFullState(); };

		    window.zalsabex.register({
		      onResume: function(d){ isOpen=true; show('onResume '+JSON.stringify(d||{})); apply(); },
		      onSuspend: function(d){ if(d&&d.reason==='hidden') isOpen=false; show('onSuspend '+JSON.stringify(d||{})); apply(); },
		      onStateChanged: function(cart){ renderCart(cart); },
		      onClose: function(d){ isOpen=false; isPlaying=false; show('onClose '+JSON.stringify(d||{})); apply(); },
		      stopPlayback: function(){ isPlaying=false; show('stopPlayback (shell)'); apply(); window.zalsabex.playbackStopped(); }
		    });
		    window.zalsabex.ready({version:1});
		    show('ready() — waiting for shell');
		  })();
		  </script>
		</body></html>
		""";

	/// <summary>
	/// Same name as the integration field in ShimJs and the WebViewIntegration attribute on the
	/// class; the three are separate literals.
	/// </summary>
	public const string IntegrationNameConst = "cart";
	/// <summary>
	/// Null means the cart has no contract version, so the shim passes contract: null and
	/// ContractVersion returns null.
	/// </summary>
	public const string ContractVersionConst = null;
	/// <summary>
	/// The same hash is written again inside ShimJs and returned by ContractHash, so changing only
	/// this constant would leave the shim's copy different.
	/// </summary>
	public const string ContractHashConst = "c55b284785e73969";

	/// <summary>The page shim that installs the runtime bridge for this integration.</summary>
	public const string ShimJs = "(function () {\r\n  if (!window.ZalsabexRuntime) throw new Error('zalsabex: ZalsabexRuntime not injected before shim');\r\n  window.ZalsabexRuntime.install({\r\n    integration: 'cart',\r\n    contract: null,\r\n    contractHash: 'c55b284785e73969',\r\n    methods: ['addItem', 'ready', 'fail', 'pageLog', 'playbackStopped', 'ping', 'pong', 'localize', 'requestFullState'],\r\n    stateChannel: 'onStateChanged'\r\n  });\r\n})();\r\n";

	/// <summary>The TypeScript declarations of the page API and the cart state.</summary>
	public const string DtsText = "export interface ZalsabexStateNode {\n  readonly $t?: string;\n  readonly $id?: number;\n}\r\nexport interface CartState extends ZalsabexStateNode {\r\n  readonly lines: ReadonlyArray<CartLine>;\r\n  readonly total: number;\r\n}\r\nexport interface CartLine extends ZalsabexStateNode {\r\n  readonly sku: string;\r\n  readonly qty: number;\r\n}\r\nexport interface ResumeArgs {\n  firstShow: boolean;\n  reason: string;\n}\r\nexport interface SuspendArgs {\n  reason: string;\n}\r\nexport interface CloseArgs {\n  reason: string;\n}\r\nexport interface LocalizeArgs {\n  /** the English source strings this surface renders. Ask ONCE, for all of them. */\n  keys: string[];\n}\r\nexport interface LocalizedString {\n  /** echoed back exactly as asked, so the page can build its own map. */\n  key: string;\n  /** the listener's language, or the English key when there is no translation. */\n  text: string;\n}\r\nexport interface LocalizedStrings {\n  strings: LocalizedString[];\n}\r\nexport interface ReadyArgs {\n  /** semver range this page works with, e.g. \"^1.0\". Required for a page deployed separately from Zalsabex. */\n  contract?: string;\n  /** this page build's own id, for the deploy log. Not a contract version. */\n  build?: string;\n}\r\nexport interface HandshakeArgs {\n  integration: string;\n  /** the shell's EXACT contract version, or null when unversioned. */\n  contract: string | null;\n  hash: string;\n  /** false => this page will NOT be driven: no onResume, no state, no deltas. */\n  accepted: boolean;\n  reason: string | null;\n}\r\nexport interface FailArgs {\n  reason: string;\n}\r\nexport interface ZalsabexContract {\n  integration: string;\n  /** delivered by the shell with this shim, so it is readable BEFORE ready(). */\n  version: string | null;\n  hash: string;\n}\r\nexport interface ZalsabexApi {\r\n  register(impl: ZalsabexPage): void;\r\n  readonly contract: ZalsabexContract;\r\n  addItem(a: CartLine): void;\r\n  ready(a?: ReadyArgs): void;\r\n  fail(a: FailArgs): void;\r\n  pageLog(a: { line: string }): void;\r\n  playbackStopped(): void;\r\n  ping(): void;\r\n  pong(): void;\r\n  localize(a: LocalizeArgs): void;\r\n  requestFullState(): void;\r\n  __invoke(name: string, args: any): void;\r\n}\r\nexport interface ZalsabexPage {\r\n  onHandshake?(a: HandshakeArgs): void;\r\n  onResume?(a: ResumeArgs): void;\r\n  onSuspend?(a: SuspendArgs): void;\r\n  onClose?(a: CloseArgs): void;\r\n  stopPlayback?(): void;\r\n  onLocalized?(a: LocalizedStrings): void;\r\n  onStateChanged?(state: CartState): void;\r\n}\r\n";

	/// <summary>
	/// Every connection starts from an empty CartState with no lines, so its derived Total is 0.
	/// </summary>
	public CartConnection() : base(new CartState())
	{
	}

	/// <summary>
	/// The cart's one mutation: a line whose SKU is already in the cart has its quantity
	/// increased; otherwise the line is appended.
	/// </summary>
	[IntegrationMethod]
	public void AddItem(CartLine line)
	{
		// The SKU is the upsert key. Example: with a cart holding (vinyl, 2), adding (vinyl, 1)
		// gives (vinyl, 3) and Total 3 × 29.99 = 89.97. Adding (tote, 1) then appends a new line
		// priced at the 9.99 fallback, and Total becomes 99.96. This follows the same rule as
		// CartDemo.AddItem, but runs inside a transaction.
		Mutate(s => s.Lines.Upsert(
			line.sku,                                              // the unique key
			existing => existing with { qty = existing.qty + line.qty }, // existing → update its qty
			line));                                                // absent   → insert the line
	}

	public override string IntegrationName => IntegrationNameConst;

	/// <summary>
	/// Returns null directly rather than reading ContractVersionConst; the two hold the same value.
	/// </summary>
	public override string ContractVersion => null;

	public override string ContractHash => ContractHashConst;

	/// <summary>
	/// Routes a page call by its method name. The cases are the same nine names listed in the
	/// shim's methods array, and any other name is ignored without error.
	/// </summary>
	protected override void DispatchCore(string method, string argsJson)
	{
		switch (method)
		{
			case "addItem":
				// Only addItem is deserialized here, with the shared WireJson settings; the other
				// calls pass their raw JSON to the base handlers or take no arguments.
				AddItem(JsonConvert.DeserializeObject<CartLine>(argsJson, WebViewConnection.WireJson));
				return;
			case "ready":
				// The demo page sends {version:1} here once it has registered its callbacks.
				OnPageReady(argsJson);
				return;
			case "fail":
				OnPageFailed(argsJson);
				return;
			case "pageLog":
				// The demo page's show() sends every log line here as {line: text}.
				OnPageLog(argsJson);
				return;
			case "playbackStopped":
				// The demo page sends this after handling the shell's stopPlayback callback.
				OnPlaybackStopped();
				return;
			case "ping":
				OnPagePing();
				return;
			case "pong":
				OnPagePong();
				return;
			case "localize":
				OnPageLocalize(argsJson);
				return;
			case "requestFullState":
				// The demo page's Resync button sends this call.
				RequestFullState();
				return;
			default:
				// Unknown method names return silently.
				return;
		}
	}

	/// <summary>
	/// Matches stateChannel in ShimJs and the onStateChanged callback that the page registers.
	/// </summary>
	protected override string StateChannelWire => "onStateChanged";

	/// <summary>Runs an edit on a transaction over the current root and commits the result.</summary>
	public void Mutate(CartStateEdit edit)
	{
		Commit(root =>
		{
			// Each call builds a new transaction over the root that Commit passes in, and every
			// cursor the edit creates writes to this same transaction.
			var txn = new StateTxn<CartState>(root);
			// Because the cursor is a ref struct, the edit cannot store it or capture it in a
			// lambda, so it cannot be used after this call.
			edit(new CartStateCursor(txn));
			// The transaction's Root after all cursor edits becomes the value returned to Commit.
			return txn.Root;
		});
	}
}

/// <summary>Registers the cart sample with its demo page under app://cart when the module loads.</summary>
internal static class CartSampleRegistration
{
	/// <summary>
	/// Runs when the module is initialized, so the cart is registered without any explicit call.
	/// </summary>
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Init()
	{
		// The factory builds a new CartConnection each time it is invoked, each starting from an
		// empty cart. Single repeats the cardinality given in the class attribute.
		QuameRio.WebView.WebViewRegistry.RegisterInline("app://cart", () => new CartConnection(),
			CartConnection.ShimJs, CartConnection.DemoHtml, WebViewIntegrationCardinality.Single, null);
	}
}
