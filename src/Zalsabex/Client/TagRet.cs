/*
 * Holds a tag and a selection; assigning property_selected also signals a change through RootBase.
 */
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client
{
	public class TagRet
	{
		public TagLite Tag;
		public string Selected;

		public TagLite property_tag => Tag;
		public string property_selected { get=> Selected; set{Selected=value; RootBase.Instance.NotifyChanged(this);} }
	} // class
} // namespace
