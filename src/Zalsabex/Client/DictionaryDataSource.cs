using System.Collections.Generic;
using Zendazo.Runtime;

namespace Zalsabex.Client
{
	/// <summary>
	/// Wraps a Dictionary so scripts can read it by key without getting exceptions.
	/// </summary>
	public class DictionaryDataSource<K, V>
	{
		private Dictionary<K, V> _dictionary = new Dictionary<K, V>();

		/// <summary>
		/// Reading a missing key here throws, as Dictionary does. Scripts should use subscript_get
		/// instead.
		/// </summary>
		public V this[K key]
		{
			get
			{
				return _dictionary[key];
			}
			set
			{
				_dictionary[key] = value;
			}
		}

		/// <summary>
		/// Returns null for a null key or a missing key instead of throwing.
		/// </summary>
		public object subscript_get(K key)
		{
			if (key == null) return null;
			V ret;
			if (_dictionary.TryGetValue(key, out ret))
				return ret;
			else
				return null;
		}

		/// <summary>
		/// This throws if the key is already present. Use the indexer to overwrite an entry.
		/// </summary>
		public void Add(K key, V item)
		{
			_dictionary.Add(key, item);
		}

		public void Clear() { _dictionary.Clear(); }
	}
}
