/*
 * Stack panel loaded from `<stackpanel>`: its data property goes into StackPanelBase's _dataprop,
 * and an optional single `<item>` template is stored in its _template field.
 */
using Zendazo;

namespace QuameRio
{
	[ZendazoObject("stackpanel", OnLoaded="OnLoaded")]
	public sealed class StackPanel : StackPanelBase
	{
		[ZendazoConstructor]
		public StackPanel(Engine engine, LoadContext loadcontext)
			: base(engine, loadcontext, "stackpanel")
		{
		}





		[ZendazoProperty("data")]
		public object __stackpaneldataprop
		{
			set {
				this._dataprop.Set(this, value);
			}
		}
		[ZendazoChildObject("item", Count=ChildCount.ZeroOrOne)]
		public void AddItemTemplate(Template<StackPanelItemTemplateInstance> template)
		{
			this._template = template;
		}
	}
}
