/*
 * Loads a genre's edit info from the broker, wraps its parent and description in edit units, and
 * sends them back as a one-genre library edit. method_load must succeed before method_save or
 * method_is_valid_parent_genre, since both read the loaded state.
 */
using System;
using System.Runtime.CompilerServices;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;


namespace Zalsabex.Client.Models
{
	public class GenreEdit
	{
		readonly RootBase _root;

		public GenreEdit(RootBase root)
		{
			_root = root;
		}

		GenreEditInfo _e;
		GenreEditUnit _e_parentGenre;
		StringEditUnit _e_description;

		public void method_load(string genre, Action<string> cb)
		{
			_root.Broker.Library.GetGenreEditInfo(genre, res =>
			{
				if (res.IsSuccess)
					ev_load(res.Value);

				cb((string)res.Status);
			});

			// Notifies at request time; ev_load notifies again once a successful reply has been
			// loaded.
			_root.NotifyChanged(this);
		}

		public void method_save(Action<string> cb)
		{
			LibraryEdit le = new LibraryEdit();
			// The edit is keyed by the loaded genre's name, and each unit writes its part into the
			// edit before it is sent.
			Zalsabex.Broker.Api.GenreEdit edit = new Zalsabex.Broker.Api.GenreEdit { Genre = _e.Genre.Name };
			le.Genres.Add(edit);
			_e_parentGenre.Save(edit.Parent);
			_e_description.Save(edit.Description);
			_root.Broker.Library.Edit(le, res => 
			{
				cb((string)res.Status);
			});
		}

		void ev_load(GenreEditInfo e)
		{
			_e = e;

			_e_parentGenre = new GenreEditUnit(e.Parent);
			_e_description = new StringEditUnit(e.Description);

			_root.NotifyChanged(this);
		}

		public bool method_is_valid_parent_genre(GenreLite p)
		{
			// Walks up from p through its parents and returns false if the edited genre is p or
			// any ancestor of p, so the genre cannot end up under itself.
			while (p != null)
			{
				if (p == _e.Genre)
					return false;
				p = p.Parent;
			}

			return true;
		}

		public void method_discard()
		{
		}

		public GenreEditUnit property_parent_genre
		{
			get { return _e_parentGenre; }
		}

		public StringEditUnit property_description
		{
			get { return _e_description; }
		}
	}
}
