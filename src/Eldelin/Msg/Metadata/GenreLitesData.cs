/*
 * Carries a list of GenreLite records, a second list of ancestor GenreLite records and an optional
 * LiteMetadata block as one message. A reader builds it through MakeObjectField, which creates
 * children, or through SetField, which takes finished values. Names it does not recognize go to a
 * DynamicMessage created on first need. HasUnknownFields, Clone and Serialize all take that holder
 * into account. No field here is required, so Validate checks only the children that are present.
 */
using System;
using System.Collections.Generic;
using Messaging;
using Eldelin.Msg.Metadata;

namespace Eldelin.Msg.Metadata
{
	public class GenreLitesData : IMessage, ICloneable, global::Messaging.IReportsUnknownFields
	{
		internal class Singleton
		{
			public static global::Eldelin.Msg.Metadata.GenreLitesData Instance = new global::Eldelin.Msg.Metadata.GenreLitesData();

			private Singleton()
			{
			}
		}

		/// <summary>
		/// Every caller receives the same shared instance held by Singleton, not a new empty
		/// message.
		/// </summary>
		public static global::Eldelin.Msg.Metadata.GenreLitesData Empty
		{
			get
			{
				return global::Eldelin.Msg.Metadata.GenreLitesData.Singleton.Instance;
			}
		}

		public string MessageTypeName
		{
			get
			{
				return GetType().FullName;
			}
		}

		/// <summary>
		/// Non-null only after SetField or MakeObjectField has received an unrecognized name. Its
		/// mere presence makes HasUnknownFields return true.
		/// </summary>
		private DynamicMessage _dynamicmessage;

		private List<global::Eldelin.Msg.Metadata.GenreLite> _Genres = new List<global::Eldelin.Msg.Metadata.GenreLite>();

		private List<global::Eldelin.Msg.Metadata.GenreLite> _AncestorGenres = new List<global::Eldelin.Msg.Metadata.GenreLite>();

		private global::Eldelin.Msg.Metadata.LiteMetadata _Dependencies;

		/// <summary>
		/// Looks at the unknown-field holder first, then every Genres entry, then every
		/// AncestorGenres entry, then Dependencies, and returns true at the first hit. With empty
		/// lists and no Dependencies, the answer rests on the holder alone.
		/// </summary>
		public bool HasUnknownFields
		{
			get
			{
				if (_dynamicmessage != null)
				{
					return true;
				}
				using (List<global::Eldelin.Msg.Metadata.GenreLite>.Enumerator enumerator = _Genres.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.HasUnknownFields)
						{
							return true;
						}
					}
				}
				using (List<global::Eldelin.Msg.Metadata.GenreLite>.Enumerator enumerator2 = _AncestorGenres.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						if (enumerator2.Current.HasUnknownFields)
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

		public IList<global::Eldelin.Msg.Metadata.GenreLite> Genres
		{
			get
			{
				return _Genres;
			}
			// Takes a copy of the supplied sequence, so the caller's collection and this message
			// stop sharing entries; the getter returns the live list that Clone and readers add
			// to.
			set
			{
				_Genres = new List<global::Eldelin.Msg.Metadata.GenreLite>(value);
			}
		}

		public IList<global::Eldelin.Msg.Metadata.GenreLite> AncestorGenres
		{
			get
			{
				return _AncestorGenres;
			}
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

		public GenreLitesData()
		{
		}

		public override string ToString()
		{
			return StringMessageWriter.MessageToStringForLog(this);
		}

		public void SetField(string name, object value)
		{
			// The first letter only narrows the choice. The exact name must still match, otherwise
			// the value falls through to the unknown-field holder.
			switch (name[0])
			{
			case 'G':
				if (name == "Genres")
				{
					// Each call adds one entry, so a sequence of "Genres" values builds up the
					// list in arrival order.
					_Genres.Add((global::Eldelin.Msg.Metadata.GenreLite)value);
					return;
				}
				break;
			case 'A':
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
		/// Each list element, Dependencies and the unknown-field holder are cloned rather than
		/// shared, giving a copy that can be changed without touching this instance.
		/// </summary>
		public object Clone()
		{
			global::Eldelin.Msg.Metadata.GenreLitesData genreLitesData = new global::Eldelin.Msg.Metadata.GenreLitesData();
			foreach (global::Eldelin.Msg.Metadata.GenreLite genre in _Genres)
			{
				genreLitesData.Genres.Add((global::Eldelin.Msg.Metadata.GenreLite)genre.Clone());
			}
			foreach (global::Eldelin.Msg.Metadata.GenreLite ancestorGenre in _AncestorGenres)
			{
				genreLitesData.AncestorGenres.Add((global::Eldelin.Msg.Metadata.GenreLite)ancestorGenre.Clone());
			}
			if (_Dependencies != null)
			{
				genreLitesData.Dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)Dependencies.Clone();
			}
			if (_dynamicmessage != null)
			{
				genreLitesData._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
			}
			return genreLitesData;
		}

		public void Serialize(IMessageWriter writer)
		{
			// Both arrays are written in fixed order, Genres before AncestorGenres, and each is
			// bracketed by BeginArray and EndArray even when it has no entries. Dependencies
			// follows only when set, and unknown fields come last.
			writer.BeginArray("Genres");
			using (List<global::Eldelin.Msg.Metadata.GenreLite>.Enumerator enumerator = _Genres.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					writer.WriteObject("Genres", enumerator.Current);
				}
			}
			writer.EndArray("Genres");
			writer.BeginArray("AncestorGenres");
			using (List<global::Eldelin.Msg.Metadata.GenreLite>.Enumerator enumerator2 = _AncestorGenres.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					writer.WriteObject("AncestorGenres", enumerator2.Current);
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
		/// Returns a new empty child already attached to this message. List names append a new
		/// element each call, while Dependencies replaces whatever was there.
		/// </summary>
		public IMessage MakeObjectField(string name)
		{
			if (name == "Genres")
			{
				global::Eldelin.Msg.Metadata.GenreLite genreLite = new global::Eldelin.Msg.Metadata.GenreLite();
				_Genres.Add(genreLite);
				return genreLite;
			}
			if (name == "AncestorGenres")
			{
				global::Eldelin.Msg.Metadata.GenreLite genreLite2 = new global::Eldelin.Msg.Metadata.GenreLite();
				_AncestorGenres.Add(genreLite2);
				return genreLite2;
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
		/// Each list is numbered from zero on its own, which is why the counter is reset between
		/// them. With prefix "p", the first Genres entry is checked as "p[0]/Genres" and the first
		/// ancestor as "p[0]/AncestorGenres".
		/// </summary>
		public void Validate(string prefix)
		{
			int num = 0;
			foreach (global::Eldelin.Msg.Metadata.GenreLite genre in _Genres)
			{
				genre.Validate(prefix + "[" + num + "]/Genres");
				num++;
			}
			num = 0;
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

		/// <summary>
		/// The lists are emptied in place, so references taken earlier from the getters see the
		/// empty lists too.
		/// </summary>
		public void Clear()
		{
			_Genres.Clear();
			_AncestorGenres.Clear();
			_Dependencies = null;
		}
	}
}
