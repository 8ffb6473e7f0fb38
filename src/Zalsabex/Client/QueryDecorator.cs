using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Client
{
	/// <summary>
	/// Turns a query's elements into what a view shows: optionally one null element beside them
	/// (the "none" entry), a flag for a failed query, and a tree built from the elements' names,
	/// whose parts are separated by '|' ("Classical|Baroque" is a child of "Classical").
	/// </summary>
	public class QueryDecorator<T> where T : class
	{
		readonly IReadOnlyList<T> _query;
		bool _nullprovider;
		bool _haserror;

		/// <param name="query">The query's elements; null when the query failed.</param>
		public QueryDecorator(IReadOnlyList<T> query)
		{
			_query = query;
		}

		/// <summary>Adds a null element to the query's elements.</summary>
		public QueryDecorator<T> AddNullProvider()
		{
			_nullprovider = true;
			return this;
		}

		/// <summary>The result reports through HasError whether the query failed.</summary>
		public QueryDecorator<T> AddHasError()
		{
			_haserror = true;
			return this;
		}

		/// <summary>
		/// Builds the tree. Elements for which exclude answers true are left out; each remaining
		/// element hangs under the nearest element whose name is a '|'-prefix of its own name;
		/// nodes for which drop answers true are taken out with their children; sort orders each
		/// level's elements.
		/// </summary>
		public Tree ToTree(Func<IList<T>, IList<T>> sort, Func<T, bool> exclude, Func<T, string> name, Func<Node, bool> drop)
		{
			var elements = new List<T>();
			if (_query != null)
				elements.AddRange(_query);
			if (_nullprovider)
				elements.Add(null);

			var bypath = new Dictionary<string, Node>();
			var nodes = new List<Node>();
			foreach (var t in elements)
			{
				if (exclude(t))
					continue;
				var node = new Node(t, name(t) ?? "");
				nodes.Add(node);
				bypath.TryAdd(node.Name, node);
			}

			var top = new Tree(_haserror && _query == null);
			foreach (var node in nodes)
			{
				if (drop(node))
					continue;
				Node parent = null;
				var path = node.Name;
				for (int i = path.LastIndexOf('|'); i > 0 && parent == null; i = path.LastIndexOf('|', i - 1))
					bypath.TryGetValue(path.Substring(0, i), out parent);
				if (parent != null && drop(parent))
					continue;
				(parent != null ? parent.Children : top).Add(node);
			}
			top.Sort(sort);
			return top;
		}

		/// <summary>One element of the tree and the elements under it.</summary>
		public class Node
		{
			public Node(T value, string name)
			{
				Value = value;
				Name = name;
			}

			public T Value { get; }
			public bool HasValue { get { return Value != null; } }
			public string Name { get; }
			public Tree Children { get; } = new Tree(false);
		}

		/// <summary>One level of the tree: its elements, and (by index) their nodes.</summary>
		public class Tree : List<T>
		{
			readonly List<Node> _nodes = new List<Node>();

			public Tree(bool haserror)
			{
				HasError = haserror;
			}

			/// <summary>Whether the query failed (only when AddHasError was asked for).</summary>
			public bool HasError { get; }

			public new Node this[int index] { get { return _nodes[index]; } }

			internal void Add(Node node)
			{
				_nodes.Add(node);
				base.Add(node.Value);
			}

			internal void Sort(Func<IList<T>, IList<T>> sort)
			{
				var sorted = sort(new List<T>(this));
				var order = new List<Node>();
				foreach (var v in sorted)
				{
					var n = _nodes.FirstOrDefault(x => ReferenceEquals(x.Value, v) && !order.Contains(x));
					if (n != null)
						order.Add(n);
				}
				_nodes.Clear();
				Clear();
				foreach (var n in order)
				{
					_nodes.Add(n);
					base.Add(n.Value);
					n.Children.Sort(sort);
				}
			}
		}
	}
}
