/*
 * Carries a list of PerformanceLite records and an optional LiteMetadata block as one message. It
 * is filled by a reader through MakeObjectField, which creates and attaches children, or through
 * SetField, which takes finished values. Unrecognized names are stored in a DynamicMessage created
 * on first use. HasUnknownFields reports that holder, Clone copies it, and Serialize writes it
 * after the known fields. No field is required, so Validate checks only what is present.
 */
using System;
using System.Collections.Generic;
using Messaging;
using Eldelin.Msg.Metadata;

namespace Eldelin.Msg.Metadata
{
	public class PerformanceLitesData : IMessage, ICloneable, global::Messaging.IReportsUnknownFields
	{
		internal class Singleton
		{
			public static global::Eldelin.Msg.Metadata.PerformanceLitesData Instance = new global::Eldelin.Msg.Metadata.PerformanceLitesData();

			private Singleton()
			{
			}
		}

		/// <summary>
		/// All callers share the single instance held by Singleton.
		/// </summary>
		public static global::Eldelin.Msg.Metadata.PerformanceLitesData Empty
		{
			get
			{
				return global::Eldelin.Msg.Metadata.PerformanceLitesData.Singleton.Instance;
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
		/// Remains null until an unrecognized field name comes in through SetField or
		/// MakeObjectField. Being non-null is enough to make HasUnknownFields true.
		/// </summary>
		private DynamicMessage _dynamicmessage;

		private List<global::Eldelin.Msg.Metadata.PerformanceLite> _Performances = new List<global::Eldelin.Msg.Metadata.PerformanceLite>();

		private global::Eldelin.Msg.Metadata.LiteMetadata _Dependencies;

		/// <summary>
		/// Checks the unknown-field holder, then each PerformanceLite, then Dependencies, and
		/// returns true at the first that reports unknown fields. An empty list and a null
		/// Dependencies contribute nothing.
		/// </summary>
		public bool HasUnknownFields
		{
			get
			{
				if (_dynamicmessage != null)
				{
					return true;
				}
				using (List<global::Eldelin.Msg.Metadata.PerformanceLite>.Enumerator enumerator = _Performances.GetEnumerator())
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

		public IList<global::Eldelin.Msg.Metadata.PerformanceLite> Performances
		{
			get
			{
				return _Performances;
			}
			// Copies the supplied items into a new list rather than keeping the caller's
			// collection. The getter, in contrast, exposes the live list.
			set
			{
				_Performances = new List<global::Eldelin.Msg.Metadata.PerformanceLite>(value);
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

		public PerformanceLitesData()
		{
		}

		public override string ToString()
		{
			return StringMessageWriter.MessageToStringForLog(this);
		}

		public void SetField(string name, object value)
		{
			// The first-letter switch only narrows the choice. The exact name must match, or the
			// value is handed to the unknown-field holder.
			switch (name[0])
			{
			case 'P':
				if (name == "Performances")
				{
					// Repeated "Performances" values accumulate: each call appends one entry and
					// replaces none.
					_Performances.Add((global::Eldelin.Msg.Metadata.PerformanceLite)value);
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
		/// Clones each entry, Dependencies when set, and the unknown-field holder, so the copy and
		/// this instance can be changed independently.
		/// </summary>
		public object Clone()
		{
			global::Eldelin.Msg.Metadata.PerformanceLitesData performanceLitesData = new global::Eldelin.Msg.Metadata.PerformanceLitesData();
			foreach (global::Eldelin.Msg.Metadata.PerformanceLite performance in _Performances)
			{
				performanceLitesData.Performances.Add((global::Eldelin.Msg.Metadata.PerformanceLite)performance.Clone());
			}
			if (_Dependencies != null)
			{
				performanceLitesData.Dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)Dependencies.Clone();
			}
			if (_dynamicmessage != null)
			{
				performanceLitesData._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
			}
			return performanceLitesData;
		}

		public void Serialize(IMessageWriter writer)
		{
			// The array markers are written even for an empty list, and every entry is written
			// under the name "Performances".
			writer.BeginArray("Performances");
			using (List<global::Eldelin.Msg.Metadata.PerformanceLite>.Enumerator enumerator = _Performances.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					writer.WriteObject("Performances", enumerator.Current);
				}
			}
			writer.EndArray("Performances");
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
		/// A "Performances" request appends and returns a new empty entry for the reader to fill. A
		/// "Dependencies" request replaces any earlier block.
		/// </summary>
		public IMessage MakeObjectField(string name)
		{
			if (name == "Performances")
			{
				global::Eldelin.Msg.Metadata.PerformanceLite performanceLite = new global::Eldelin.Msg.Metadata.PerformanceLite();
				_Performances.Add(performanceLite);
				return performanceLite;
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
		/// Entries are numbered from zero, so with prefix "root" the third entry is checked as
		/// "root[2]/Performances". Dependencies is checked only when set.
		/// </summary>
		public void Validate(string prefix)
		{
			int num = 0;
			foreach (global::Eldelin.Msg.Metadata.PerformanceLite performance in _Performances)
			{
				performance.Validate(prefix + "[" + num + "]/Performances");
				num++;
			}
			if (_Dependencies != null)
			{
				_Dependencies.Validate(prefix + "/Dependencies");
			}
		}

		public void Clear()
		{
			// Empties the list in place, which also empties any reference to it obtained earlier
			// from the getter.
			_Performances.Clear();
			_Dependencies = null;
		}
	}
}
