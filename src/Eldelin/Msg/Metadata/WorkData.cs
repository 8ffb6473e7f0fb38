/*
 * Gathers one required Work with full Performance and Track lists and an optional LiteMetadata
 * block into a single message. A reader fills it field by field through MakeObjectField, which
 * creates and attaches children, or through SetField, which accepts finished values. Names it does
 * not know are kept in a DynamicMessage created on first need. HasUnknownFields reports that
 * holder, Clone copies it, and Serialize writes it last. Validate insists on Work and then checks
 * every child under a path built from the caller's prefix.
 */
using System;
using System.Collections.Generic;
using Messaging;
using Eldelin.Msg.Metadata;

namespace Eldelin.Msg.Metadata
{
	public class WorkData : IMessage, ICloneable, global::Messaging.IReportsUnknownFields
	{
		internal class Singleton
		{
			public static global::Eldelin.Msg.Metadata.WorkData Instance = new global::Eldelin.Msg.Metadata.WorkData();

			private Singleton()
			{
			}
		}

		/// <summary>
		/// Returns the one instance held by Singleton, so every caller shares it.
		/// </summary>
		public static global::Eldelin.Msg.Metadata.WorkData Empty
		{
			get
			{
				return global::Eldelin.Msg.Metadata.WorkData.Singleton.Instance;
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
		/// Null until a name other than Work, Performances, Tracks or Dependencies arrives. Once it
		/// is set, HasUnknownFields reports true.
		/// </summary>
		private DynamicMessage _dynamicmessage;

		private global::Eldelin.Msg.Metadata.Work _Work;

		private List<global::Eldelin.Msg.Metadata.Performance> _Performances = new List<global::Eldelin.Msg.Metadata.Performance>();

		private List<global::Eldelin.Msg.Metadata.Track> _Tracks = new List<global::Eldelin.Msg.Metadata.Track>();

		private global::Eldelin.Msg.Metadata.LiteMetadata _Dependencies;

		/// <summary>
		/// Visits the holder, Work, every Performance, every Track and then Dependencies, in that
		/// order, and stops at the first that reports unknown fields. Null single children and
		/// empty lists add nothing.
		/// </summary>
		public bool HasUnknownFields
		{
			get
			{
				if (_dynamicmessage != null)
				{
					return true;
				}
				if (_Work != null && _Work.HasUnknownFields)
				{
					return true;
				}
				using (List<global::Eldelin.Msg.Metadata.Performance>.Enumerator enumerator = _Performances.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						if (enumerator.Current.HasUnknownFields)
						{
							return true;
						}
					}
				}
				using (List<global::Eldelin.Msg.Metadata.Track>.Enumerator enumerator2 = _Tracks.GetEnumerator())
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

		public global::Eldelin.Msg.Metadata.Work Work
		{
			get
			{
				return _Work;
			}
			set
			{
				_Work = value;
			}
		}

		public IList<global::Eldelin.Msg.Metadata.Performance> Performances
		{
			get
			{
				return _Performances;
			}
			// Both list setters copy the given sequence into a new list, so the caller's
			// collection is not shared; the getters return the live lists.
			set
			{
				_Performances = new List<global::Eldelin.Msg.Metadata.Performance>(value);
			}
		}

		public IList<global::Eldelin.Msg.Metadata.Track> Tracks
		{
			get
			{
				return _Tracks;
			}
			set
			{
				_Tracks = new List<global::Eldelin.Msg.Metadata.Track>(value);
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

		public WorkData()
		{
		}

		public override string ToString()
		{
			return StringMessageWriter.MessageToStringForLog(this);
		}

		public void SetField(string name, object value)
		{
			// The switch picks a candidate by first letter and the full comparison confirms it. A
			// name such as "Tx" or "Wrong" ends up in the unknown-field holder.
			switch (name[0])
			{
			case 'W':
				if (name == "Work")
				{
					Work = (global::Eldelin.Msg.Metadata.Work)value;
					return;
				}
				break;
			case 'P':
				if (name == "Performances")
				{
					// List fields grow by one entry per call: two "Performances" and one "Tracks"
					// call leave two and one new entries.
					_Performances.Add((global::Eldelin.Msg.Metadata.Performance)value);
					return;
				}
				break;
			case 'T':
				if (name == "Tracks")
				{
					_Tracks.Add((global::Eldelin.Msg.Metadata.Track)value);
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
		/// Every child is cloned rather than shared, including each list entry and the
		/// unknown-field holder. Work and Dependencies are copied only when set.
		/// </summary>
		public object Clone()
		{
			global::Eldelin.Msg.Metadata.WorkData workData = new global::Eldelin.Msg.Metadata.WorkData();
			if (_Work != null)
			{
				workData.Work = (global::Eldelin.Msg.Metadata.Work)Work.Clone();
			}
			foreach (global::Eldelin.Msg.Metadata.Performance performance in _Performances)
			{
				workData.Performances.Add((global::Eldelin.Msg.Metadata.Performance)performance.Clone());
			}
			foreach (global::Eldelin.Msg.Metadata.Track track in _Tracks)
			{
				workData.Tracks.Add((global::Eldelin.Msg.Metadata.Track)track.Clone());
			}
			if (_Dependencies != null)
			{
				workData.Dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)Dependencies.Clone();
			}
			if (_dynamicmessage != null)
			{
				workData._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
			}
			return workData;
		}

		public void Serialize(IMessageWriter writer)
		{
			// Work is written without a null check, followed by the Performances array and then
			// the Tracks array. Each array is bracketed by BeginArray and EndArray even when
			// empty.
			writer.WriteObject("Work", _Work);
			writer.BeginArray("Performances");
			using (List<global::Eldelin.Msg.Metadata.Performance>.Enumerator enumerator = _Performances.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					writer.WriteObject("Performances", enumerator.Current);
				}
			}
			writer.EndArray("Performances");
			writer.BeginArray("Tracks");
			using (List<global::Eldelin.Msg.Metadata.Track>.Enumerator enumerator2 = _Tracks.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					writer.WriteObject("Tracks", enumerator2.Current);
				}
			}
			writer.EndArray("Tracks");
			// Dependencies is omitted when null, and any unknown fields are written after
			// everything known.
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
		/// Returns an empty child that is already attached: Work and Dependencies replace the
		/// existing child, while Performances and Tracks append a new element. Other names go to
		/// the unknown-field holder, which is created if needed.
		/// </summary>
		public IMessage MakeObjectField(string name)
		{
			if (name == "Work")
			{
				_Work = new global::Eldelin.Msg.Metadata.Work();
				return _Work;
			}
			if (name == "Performances")
			{
				global::Eldelin.Msg.Metadata.Performance performance = new global::Eldelin.Msg.Metadata.Performance();
				_Performances.Add(performance);
				return performance;
			}
			if (name == "Tracks")
			{
				global::Eldelin.Msg.Metadata.Track track = new global::Eldelin.Msg.Metadata.Track();
				_Tracks.Add(track);
				return track;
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
		/// A null Work throws FormatException with its path; with prefix "root" the message names
		/// "root/Work". Work is then validated under that path.
		/// </summary>
		public void Validate(string prefix)
		{
			if (_Work == null)
			{
				throw new FormatException(string.Format("Non-nullable field {0}/Work is missing", prefix));
			}
			_Work.Validate(prefix + "/Work");
			// Each list is numbered from zero independently, hence the reset, so the first Track
			// is checked as "root[0]/Tracks" even after several Performances.
			int num = 0;
			foreach (global::Eldelin.Msg.Metadata.Performance performance in _Performances)
			{
				performance.Validate(prefix + "[" + num + "]/Performances");
				num++;
			}
			num = 0;
			foreach (global::Eldelin.Msg.Metadata.Track track in _Tracks)
			{
				track.Validate(prefix + "[" + num + "]/Tracks");
				num++;
			}
			if (_Dependencies != null)
			{
				_Dependencies.Validate(prefix + "/Dependencies");
			}
		}

		public void Clear()
		{
			_Work = null;
			// Lists are emptied in place, so references from the getters also see them empty.
			_Performances.Clear();
			_Tracks.Clear();
			_Dependencies = null;
		}
	}
}
