/*
 * Wraps a single Performance, which is required, and an optional LiteMetadata block in one
 * message. A reader fills it through MakeObjectField or SetField. Any name other than the two
 * known fields is kept in a DynamicMessage created on demand. That holder is reported by
 * HasUnknownFields, copied by Clone and written by Serialize after the known fields.
 */
using System;
using Messaging;
using Eldelin.Msg.Metadata;

namespace Eldelin.Msg.Metadata
{
	public class PerformanceData : IMessage, ICloneable, global::Messaging.IReportsUnknownFields
	{
		internal class Singleton
		{
			public static global::Eldelin.Msg.Metadata.PerformanceData Instance = new global::Eldelin.Msg.Metadata.PerformanceData();

			private Singleton()
			{
			}
		}

		/// <summary>
		/// Hands back the one instance held by Singleton, shared by every caller.
		/// </summary>
		public static global::Eldelin.Msg.Metadata.PerformanceData Empty
		{
			get
			{
				return global::Eldelin.Msg.Metadata.PerformanceData.Singleton.Instance;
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
		/// Created lazily for names other than Performance and Dependencies. Its presence alone
		/// marks the message as having unknown fields.
		/// </summary>
		private DynamicMessage _dynamicmessage;

		private global::Eldelin.Msg.Metadata.Performance _Performance;

		private global::Eldelin.Msg.Metadata.LiteMetadata _Dependencies;

		/// <summary>
		/// Returns true if the unknown-field holder exists or if either child reports unknown
		/// fields. A null child is skipped rather than counted.
		/// </summary>
		public bool HasUnknownFields
		{
			get
			{
				if (_dynamicmessage != null)
				{
					return true;
				}
				if (_Performance != null && _Performance.HasUnknownFields)
				{
					return true;
				}
				if (_Dependencies != null && _Dependencies.HasUnknownFields)
				{
					return true;
				}
				return false;
			}
		}

		public global::Eldelin.Msg.Metadata.Performance Performance
		{
			get
			{
				return _Performance;
			}
			set
			{
				_Performance = value;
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

		public PerformanceData()
		{
		}

		public override string ToString()
		{
			return StringMessageWriter.MessageToStringForLog(this);
		}

		public void SetField(string name, object value)
		{
			// Matches the first letter and then the whole name, so a name like "Px" falls through
			// to the unknown-field holder.
			switch (name[0])
			{
			case 'P':
				if (name == "Performance")
				{
					Performance = (global::Eldelin.Msg.Metadata.Performance)value;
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
		/// Copies Performance, Dependencies when set, and the unknown-field holder by cloning each
		/// one, so the new message shares no child objects with this one.
		/// </summary>
		public object Clone()
		{
			global::Eldelin.Msg.Metadata.PerformanceData performanceData = new global::Eldelin.Msg.Metadata.PerformanceData();
			performanceData.Performance = (global::Eldelin.Msg.Metadata.Performance)Performance.Clone();
			if (_Dependencies != null)
			{
				performanceData.Dependencies = (global::Eldelin.Msg.Metadata.LiteMetadata)Dependencies.Clone();
			}
			if (_dynamicmessage != null)
			{
				performanceData._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
			}
			return performanceData;
		}

		public void Serialize(IMessageWriter writer)
		{
			// Performance is written without a null check, while Dependencies is written only when
			// present.
			writer.WriteObject("Performance", _Performance);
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
		/// Performance and Dependencies are replaced by a fresh empty child that the caller then
		/// fills. Any other name is passed on to the unknown-field holder.
		/// </summary>
		public IMessage MakeObjectField(string name)
		{
			if (name == "Performance")
			{
				_Performance = new global::Eldelin.Msg.Metadata.Performance();
				return _Performance;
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
		/// A missing Performance throws FormatException carrying the path, for example
		/// "root/Performance" with prefix "root". Otherwise the child is validated under that path,
		/// and Dependencies is validated only when present.
		/// </summary>
		public void Validate(string prefix)
		{
			if (_Performance == null)
			{
				throw new FormatException(string.Format("Non-nullable field {0}/Performance is missing", prefix));
			}
			_Performance.Validate(prefix + "/Performance");
			if (_Dependencies != null)
			{
				_Dependencies.Validate(prefix + "/Dependencies");
			}
		}

		public void Clear()
		{
			_Performance = null;
			_Dependencies = null;
		}
	}
}
