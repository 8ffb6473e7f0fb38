/*
 * Exposes the language list held on the root's Broo object as an indexable data source. Setting
 * the current language saves it through the engine, stores it on Broo, refreshes localization
 * preferences when a broker is present, and raises Changed.
 */
using Eldelin;


using Zalsabex.Client;
using Base;

using QuameRio;

namespace Zalsabex.Client.Models
{
	public class Languages : System.IDataSource
	{
		readonly RootBase _root;

		public Languages(RootBase root) 
		{
			_root = root;
		}

		public Zalsabex.Language CurrentLanguage 
		{
			get { return _root.Broo.CurrentLanguage; }	
			// The setter does not assign directly; it goes through SaveDefaultLanguage so the
			// choice is also saved and listeners are notified.
			set
	        {
			 	SaveDefaultLanguage(value);
			}
		}

		public event DataSourceChangedDelegate Changed;

		object System.IDataSource.this[int idx] { get { return _root.Broo.Languages[idx]; } }

		public Zalsabex.Language this[int idx]
		{
			get { return _root.Broo.Languages[idx]; }
		}

		public int Count
		{
			get { return _root.Broo.Languages.Count; }
		}

		public void SaveDefaultLanguage(Zalsabex.Language language)
		{
    		QuameRio.Engine.SaveDefaultLanguage(language.KeyName);

			_root.Broo.CurrentLanguage = language;

			// update the service
			if (_root.Broker != null) {
				_root.Localization.UpdateLanguagePreferences();
				_root.Localization.UpdateContentPreferences();
			}


			// Changed fires after the new language is stored, so listeners reading CurrentLanguage
			// see the new value.
			if (Changed != null) Changed(this);
		}
	}

}
