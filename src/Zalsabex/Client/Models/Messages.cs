/*
 * Keeps a filtered copy of the current broker's messages and republishes it as a data source. Init
 * binds to the broker's messaging if there is one and always subscribes to broker swaps. Each
 * change in the messaging list clears and rebuilds the local list from the messages whose rule
 * tree passes on this client, then raises Changed. A rule tree is evaluated recursively against
 * the client's version, platform and product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Logging;

namespace Zalsabex.Client.Models;
using Broker = Zalsabex.Broker.Api.Broker;

public class Messages : IDataSource
{
	public Messages(Zalsabex.Client.RootBase root)
	{
		this._root = root;
	}

	public void Init()
	{
		Log.WriteDebug("init, broker null? {0}, messaging null? {1}", _root.Broker == null, _root?.Broker?.Messaging == null);
		if((_root.Broker?.Messaging) != null)
		{
			_messaging = _root.Broker.Messaging;
			((IDataSource)_messaging.Messages).Changed += ev_messaging_changed;
			ev_messaging_changed(_messaging.Messages);
		}
		(_root).BrokerChanged += ev_broker_changed;
	}

	/// <summary>
	/// Unhooks the old messaging before hooking the new one, so one instance never listens to two
	/// lists. Changed is raised here only when no new messaging follows, because rebinding raises
	/// it through ev_messaging_changed.
	/// </summary>
	private void ev_broker_changed(Broker oldbroker, Broker newbroker)
	{
		if((oldbroker?.Messaging) != null)
		{
			((IDataSource)oldbroker.Messaging.Messages).Changed -= ev_messaging_changed;
			(_list).Clear();
			if((!((newbroker?.Messaging) != null) && Changed != null))
			{
				Changed(this);
			}
		}
		if((newbroker?.Messaging) != null)
		{
			_messaging = newbroker.Messaging;
			((IDataSource)_messaging.Messages).Changed += ev_messaging_changed;
			// The fetch result is ignored; the list is refreshed later by the Changed event.
			_messaging.GetMessages(res =>
			{
				return;
			});
			ev_messaging_changed(_messaging.Messages);
		}
	}

	private void ev_messaging_changed(IDataSource _)
	{
		(Log).WriteDebug("messaging changed, before count: {0}", _list.Count);
		(_list).Clear();
		if(_messaging.Messages != null)
		{
			(_list).AddRange(((IEnumerable<Message>)_messaging.Messages).Where(delegate (Message m)
			{
				return eval_message(m);
			}));
		}
		(Log).WriteDebug("messaging changed, after count: {0}", _list.Count);
		if((Changed != null))
		{
			Changed(this);
		}
	}

	private bool eval_message(Message m)
	{
		(Log).WriteDebug($"[rules] eval rule for message created at: {m.CreatedAt}");
		return eval_rule(m.Rule);
	}

	/// <summary>
	/// A null rule passes. "and" over an empty Rules list is true through All, and "or" over an
	/// empty list is false through Any. Example: Op "&gt;=", Field "zalsabexVersion", Value "5"
	/// with MachineValue 7 gives 7 &gt;= 5, which is true.
	/// </summary>
	private bool eval_rule(Rule rule, string indent_="")
	{
		String indent = (indent_ + "  ");
		if((rule == null))
		{
			(Log).WriteDebug(indent + " null rule, forcing true");
			return true;
		}
		String op = (rule.Op);
		bool result = false;
		String oursval = "";
		String rulesval = "";
		if(op == "and")
		{
			result = ((System.Collections.Generic.IEnumerable<Rule>)(rule.Rules)).All(delegate (Rule x)
			{
				return eval_rule(x, indent);
			});
		}
		else if(op == "or")
		{
			result = ((System.Collections.Generic.IEnumerable<Rule>)(rule.Rules)).Any(delegate (Rule x)
			{
				return eval_rule(x, indent);
			});
		}
		else if(op == "==")
		{
			rulesval = rule.Value;
			oursval = get_client_val(rule, indent);
			// An unsupported field yields a fresh GUID, so "==" comes out false and "!=" comes out
			// true.
			result = (oursval == rule.Value);
		}
		else if(op == "!=")
		{
			rulesval = rule.Value;
			oursval = get_client_val(rule, indent);
			result = (oursval != rule.Value);
		}
		else if(Array.IndexOf(numeric_ops, op) >= 0)
		{
			// Ordered comparison supports only zalsabexVersion; a Value that does not parse as
			// Int32 leaves the result false.
			if(rule.Field == "zalsabexVersion")
			{
				if(Int32.TryParse(rule.Value, out var val))
				{
					rulesval = val.ToString();
					oursval = Eldelin.Debug.Version.MachineValue.ToString();
					if(op == "<")
					{
						result = (Eldelin.Debug.Version.MachineValue < val);
					}
					else if(op == "<=")
					{
						result = (Eldelin.Debug.Version.MachineValue <= val);
					}
					else if(op == ">")
					{
						result = (Eldelin.Debug.Version.MachineValue > val);
					}
					else if(op == ">=")
					{
						result = (Eldelin.Debug.Version.MachineValue >= val);
					}
				}
			}
			else
			{
				(Log).WriteDebug(indent + " unrecognized numeric op, forcing false");
				result = false;
			}
		}
		else
		{
			(Log).WriteDebug(indent + " unrecognized op, forcing false");
			result = false;
		}
		Log.WriteDebug($"{indent} op: {op}, our val: {oursval}, rule val: {rulesval}, result: {result}");
		return result;
	}

	private string get_client_val(Rule rule, string indent)
	{
		String rval;
		if(rule.Field == "zalsabexVersion")
		{
			rval = Eldelin.Debug.Version.MachineValue.ToString();
		}
		else if(rule.Field == "zalsabexPlatform")
		{
			rval = AppEnvironment.Platform;
		}
		else if(rule.Field == "zalsabexProduct")
		{
			rval = Eldelin.Debug.Product;
			// The mobile product matches rules written for "Zalsabex".
			if(rval == "ZalsabexMobile")
			{
				rval = "Zalsabex";
			}
		}
		else
		{
			(Log).WriteDebug(indent + "   filter rule with unsupported Field found, returning new GUID to compare false");
			// A new random value on each call keeps it from equalling any rule value.
			rval = Guid.NewGuid().ToString();
		}
		(Log).WriteDebug($"{indent}  client val for field {rule.Field} is {rval}");
		return rval;
	}

	public Message this[int idx]
	{
		get
		{
			return _list[idx];
		}
	}

	object IDataSource.this[int idx]
	{
		get
		{
			return _list[idx];
		}
	}

	public int Count
	{
		get
		{
			return _list.Count;
		}
	}

	public event DataSourceChangedDelegate Changed;

	private static readonly Zalsabex.Logging.Logger Log = new Zalsabex.Logging.Logger("broo/messaging", "messagingdebug", Zalsabex.BitsManagement.Bits.Gate("zalsabex.debug.messaging"), null, null, false);
	private readonly Zalsabex.Client.RootBase _root;
	private readonly System.Collections.Generic.List<Zalsabex.Broker.Api.Message> _list = new System.Collections.Generic.List<Zalsabex.Broker.Api.Message>();
	private Zalsabex.Broker.Api.Messaging _messaging;
	private static string[] numeric_ops = new string[] { "<", "<=", ">", ">=" };

	/// <summary>
	/// Iterates the filtered list only, so messages hidden by their rules are not dismissed.
	/// </summary>
	public void DismissAll()
	{
		foreach(var message in _list)
		{
			message.Dismiss();
		}
	}
}
