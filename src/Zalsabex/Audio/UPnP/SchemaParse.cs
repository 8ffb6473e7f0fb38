/*
 * Provides the exception type for schema parsing errors and StateVariable, which reads one
 * stateVariable element's name, data type and allowed values from a reader positioned inside it.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zalsabex.Audio.UPnP
{
	public class SchemaParseException : Exception
	{
		internal SchemaParseException()
		{
		}

		internal SchemaParseException(string s)
			: base(s)
		{
		}

		internal SchemaParseException(string s, Exception ie)
			: base(s, ie)
		{
		}
	}

	public class StateVariable
	{
		public string		Name		{ get;  private set; }
		public string		DataType	{ get;  private set; }
		public IList<string> AllowedValues { get; private set; }

		internal StateVariable(XmlTextReader r)
		{
			AllowedValues = new List<string>();

			// ReadElementString consumes the element and advances, so those cases use continue to
			// skip the extra Read. A repeated name or dataType overwrites the earlier value, while
			// allowedValue entries accumulate in order.
			if (r.Read()) {
				for (;;) {
					if (r.NodeType == XmlNodeType.Element) {
						switch (r.Name) {
							case "name":
								this.Name = r.ReadElementString();
								continue;
							case "dataType":
								this.DataType = r.ReadElementString();
								continue;
							case "allowedValue":
								this.AllowedValues.Add(r.ReadElementString());
								continue;
							default:
								break;
						}
					}
					else if (r.NodeType == XmlNodeType.EndElement && r.Name == "stateVariable") {
						return;
					}

					if (!r.Read())
						break;
				}
			}

			throw new SchemaParseException("missing </stateVariable>");
		}
	}
}
