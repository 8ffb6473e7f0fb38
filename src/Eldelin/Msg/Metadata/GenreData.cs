/*
 * Holds one Genre together with the lighter GenreLite records of its ancestor genres and an
 * optional LiteMetadata block, as a message that a reader fills through MakeObjectField and
 * SetField and that Serialize writes back out. Field names the class does not recognize are kept
 * rather than dropped: both entry points route them to a lazily created DynamicMessage, which
 * HasUnknownFields reports, Clone copies and Serialize writes after the known fields. Validate
 * requires Genre and checks each child under a path prefix.
 */
using System;
using System.Collections.Generic;
using Messaging;
using Eldelin.Msg.Metadata;

namespace Eldelin.Msg.Metadata
{
	public class GenreData : IMessage, ICloneable, global::Messaging.IReportsUnknownFields
	{
		internal class Singleton
		{
			public static global::Eldelin.Msg.Metadata.GenreData Instance = new global::Eldelin.Msg.Metadata.GenreData();

			private Singleton()
			{
			}
		}

		/// <summary>
		/// Returns the one instance held by Singleton, so every caller shares the same object
		/// instead of getting a fresh empty one.
		/// </summary>
		public static global::Eldelin.Msg.Metadata.GenreData Empty
		{
			get
			{
				return global::Eldelin.Msg.Metadata.GenreData.Singleton.Instance;
			}
		}

		/// <summary>
		/// Uses the runtime type, so it yields Eldelin.Msg.Metadata.GenreData here, or a subclass's
		/// full name when called on a subclass.
		/// </summary>
		public string MessageTypeName
		{
			get
			{
				return GetType().FullName;
			}
		}

		/// <summary>
		/// Stays null until a field name other than Genre, AncestorGenres or Dependencies arrives;
		/// once it is non-null, this message counts as carrying unknown fields.
		/// </summary>
		private DynamicMessage _dynamicmessage;

		private global::Eldelin.Msg.Metadata.Genre _Genre;

		private List<global::Eldelin.Msg.Metadata.GenreLite> _AncestorGenres = new List<global::Eldelin.Msg.Metadata.GenreLite>();

		private global::Eldelin.Msg.Metadata.LiteMetadata _Dependencies;

		/// <summary>
		/// Checks its own unknown-field holder first, then each child in field order, and stops at
		/// the first that reports true; a null Genre or Dependencies counts as having none.
		/// </summary>
		public bool HasUnknownFields
		{
			get
			{
				if (_dynamicmessage != null)
				{
					return true;
				}
				if (_Genre != null && _Genre.HasUnknownFields)
				{
					return true;
				}
				using (List<global::Eldelin.Msg.Metadata.GenreLite>.Enumerator enumerator = _AncestorGenres.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.HasUnknownFields)
						{
							return true;
						}
					}
				}
				if (_Dependencies != null && _Dependencies.HasUnknownFields)
				{
					return true;
				}
				return false;
			}
		}

		public global::Eldelin.Msg.Metadata.Genre Genre
		{
			get
			{
				return _Genre;
			}
			set
			{
				_Genre = value;
			}
		}

		public IList<global::Eldelin.Msg.Metadata.GenreLite> AncestorGenres
		{
			get
			{
				return _AncestorGenres;
			}
			// Copies the given items into a new list, so later changes to the caller's collection
			// do not show here, while the getter hands out the live list.
			set
			{
				_AncestorGenres = new List<global::Eldelin.Msg.Metadata.GenreLite>(value);
			}
		}

		public global::Eldelin.Msg.Metadata.LiteMetadata Dependencies
		{
			get
			{
				return _Dependencies;
			}
			set
			{
				_Dependencies = value;
			}
		}

		public GenreData()
		{
		}

		public override string ToString()
		{
			return StringMessageWriter.MessageToStringForLog(this);
		}

		public void SetField(string name, object value)
		{
			// Dispatches on the first letter and then confirms the full name; a name such as "Gx"
			// enters the 'G' case, fails the comparison and falls through to the unknown-field
			// path below.
			switch (name[0])
			{
			case 'G':
				if (name == "Genre")
				{
					Genre = (global::Eldelin.Msg.Metadata.Genre)value;
					return;
				}
				break;
			case 'A':
				// A list field is appended to, not replaced: three calls with "AncestorGenres" add
				// three entries.
				if (name == "AncestorGenres")
				{
					_AncestorGenres.Add((global::Eldelin.Msg.Metadata.GenreLite)value);
					return;
				}
				break;
			case 'D':
				if (name == "Dependencies")
				{
					global::Eldelin.Msg.Metadata.LiteMetadata dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)value;
					Dependencies = dependencies;
					return;
				}
				break;
			}
			if (_dynamicmessage == null)
			{
				_dynamicmessage = new DynamicMessage();
			}
			_dynamicmessage.SetField(name, value);
		}

		/// <summary>
		/// Builds a deep copy by cloning each child and the unknown-field holder, so edits to the
		/// copy do not reach this instance; a null Genre stays null.
		/// </summary>
		public object Clone()
		{
			global::Eldelin.Msg.Metadata.GenreData genreData = new global::Eldelin.Msg.Metadata.GenreData();
			genreData.Genre = (_Genre != null) ? (global::Eldelin.Msg.Metadata.Genre)_Genre.Clone() : null;
			foreach (global::Eldelin.Msg.Metadata.GenreLite ancestorGenre in _AncestorGenres)
			{
				genreData.AncestorGenres.Add((global::Eldelin.Msg.Metadata.GenreLite)ancestorGenre.Clone());
			}
			if (_Dependencies != null)
			{
				genreData.Dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)Dependencies.Clone();
			}
			if (_dynamicmessage != null)
			{
				genreData._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
			}
			return genreData;
		}

		public void Serialize(IMessageWriter writer)
		{
			writer.WriteObject("Genre", _Genre);
			// The array is opened and closed even when the list is empty, and each element is
			// written under the array's own name.
			writer.BeginArray("AncestorGenres");
			using (List<global::Eldelin.Msg.Metadata.GenreLite>.Enumerator enumerator = _AncestorGenres.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					writer.WriteObject("AncestorGenres", enumerator.Current);
				}
			}
			writer.EndArray("AncestorGenres");
			if (_Dependencies != null)
			{
				writer.WriteObject("Dependencies", _Dependencies);
			}
			if (_dynamicmessage != null)
			{
				_dynamicmessage.Serialize(writer);
			}
		}

		/// <summary>
		/// Creates an empty child for the reader to fill and returns it; for Genre and Dependencies
		/// this replaces any earlier child, while for AncestorGenres it appends a new entry.
		/// </summary>
		public IMessage MakeObjectField(string name)
		{
			if (name == "Genre")
			{
				_Genre = new global::Eldelin.Msg.Metadata.Genre();
				return _Genre;
			}
			if (name == "AncestorGenres")
			{
				global::Eldelin.Msg.Metadata.GenreLite genreLite = new global::Eldelin.Msg.Metadata.GenreLite();
				_AncestorGenres.Add(genreLite);
				return genreLite;
			}
			if (name == "Dependencies")
			{
				_Dependencies = new global::Eldelin.Msg.Metadata.LiteMetadata();
				return _Dependencies;
			}
			if (_dynamicmessage == null)
			{
				_dynamicmessage = new DynamicMessage();
			}
			return _dynamicmessage.MakeObjectField(name);
		}

		/// <summary>
		/// Genre is required and its absence throws FormatException naming the path; ancestors are
		/// checked under indexed paths, so with prefix "root" the second gets
		/// "root[1]/AncestorGenres", and Dependencies is checked only when present.
		/// </summary>
		public void Validate(string prefix)
		{
			if (_Genre == null)
			{
				throw new FormatException(string.Format("Non-nullable field {0}/Genre is missing", prefix));
			}
			_Genre.Validate(prefix + "/Genre");
			int num = 0;
			foreach (global::Eldelin.Msg.Metadata.GenreLite ancestorGenre in _AncestorGenres)
			{
				ancestorGenre.Validate(prefix + "[" + num + "]/AncestorGenres");
				num++;
			}
			if (_Dependencies != null)
			{
				_Dependencies.Validate(prefix + "/Dependencies");
			}
		}

		public void Clear()
		{
			_Genre = null;
			// Empties the existing list in place, so a list obtained earlier from the
			// AncestorGenres getter is emptied as well.
			_AncestorGenres.Clear();
			_Dependencies = null;
		}
	}
}
