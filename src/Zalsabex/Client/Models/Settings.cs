/*
 * Offers string settings over two stores, one for general settings and one under the "Client"
 * registry section, each with an in-memory cache that is filled on first read and written on every
 * change. Reads return the cached value once a name has been read or set, so later outside changes
 * to storage are not seen. Writes and removals notify the root only while a subscriber is
 * attached. The method_, property_ and subscript_ members forward to Get, Set and Remove for
 * script access.
 */
using Zendazo;
using Eldelin;
using System;
using System.Collections.Generic;

namespace Zalsabex.Client.Models
{
	public class Settings
	{
		readonly RootBase _root;
		bool _subscribed;

		Dictionary<string,string> _cache = new Dictionary<string, string>();

		public Settings(RootBase r)
        {
			_root = r;
        }

		/// <summary>
		/// Only toggles whether changes notify the root; the context is not kept.
		/// </summary>
		public void Subscribe(BrooContext cx) { _subscribed = true; }
		public void Unsubscribe(BrooContext cx) { _subscribed = false; }

		public bool Exists(string name)
		{
			// A name cached with a non-empty value by Set or Get counts as existing, even if storage
			// has since lost it; storage reads a missing setting as "", so that is left to storage.
			if (_cache.TryGetValue(name, out string cached) && !string.IsNullOrEmpty(cached))
				return true;

			return EldelinSettings.Get(name).Exists;
		}

		public string Get(string name)
		{
			if (_cache.TryGetValue(name, out string val))
				return val;

			// Whatever storage returns is cached, including the value read for a missing setting.
			val = EldelinSettings.Get(name).String;
			_cache[name] = val;
			return val;
		}

		/// <summary>
		/// The cache is updated before storage, so Get returns the new value straight away.
		/// </summary>
		public void Set(string name, string val)
		{
			_cache[name] = val;
			EldelinSettings.Get(name).String = val;

			if (_subscribed)
				_root.NotifyChanged(this);
		}

		public void Remove(string name)
		{
			EldelinSettings.Get(name).Delete();
			_cache.Remove(name);

			if (_subscribed)
				_root.NotifyChanged(this);
		}

		public void method_remove(string name) { Remove(name); }
		public string property_get(string name) { return Get(name); }
		public void property_set(string name, string val) { Set(name, val); }
		public string subscript_get(string name) { return Get(name); }
		public void subscript_set(string name, string val) { Set(name, val); }
	}

	public class Registry
	{
		readonly RootBase _root;
		bool _subscribed;

		Dictionary<string,string> _cache = new Dictionary<string, string>();

		public Registry(RootBase r)
        {
			_root = r;
        }

		public void Subscribe(BrooContext cx) { _subscribed = true; }
		public void Unsubscribe(BrooContext cx) { _subscribed = false; }

		public string Get(string name)
		{
			if (_cache.TryGetValue(name, out string val))
				return val;

			val = EldelinRegistry.Get("Client", name).String;
			_cache[name] = val;
			return val;
		}

		/// <summary>
		/// An empty or null value deletes the entry instead of storing it, so a following Get reads
		/// storage afresh.
		/// </summary>
		public void Set(string name, string val)
		{
			if (string.IsNullOrEmpty(val)) {
				_cache.Remove(name);
				EldelinRegistry.Get("Client", name).Delete();
			}
			else {
				_cache[name] = val;
				EldelinRegistry.Get("Client", name).String = val;
			}

			if (_subscribed)
				_root.NotifyChanged(this);
		}

		public void Remove(string name)
		{
			EldelinRegistry.Get("Client", name).Delete();
			_cache.Remove(name);

			if (_subscribed)
				_root.NotifyChanged(this);
		}

		public void method_remove(string name) { Remove(name); }
		public string property_get(string name) { return Get(name); }
		public void property_set(string name, string val) { Set(name, val); }
		public string subscript_get(string name) { return Get(name); }
		public void subscript_set(string name, string val) { Set(name, val); }
	}
}
