/*
 * Keeps the client's notifications in sorted order and notifies listeners through Changed on each
 * add, remove or change of the updated flag. The Updated flag is raised when a notification of a
 * type other than None is added, and it is set or cleared through MarkUpdated. ErrorEvent is an
 * error notification with editable text and no buttons or progress. The two exposure classes map
 * list and notification members to script names, and dismissal from scripts is marked as
 * user-initiated.
 */
using System;
using System.Collections.Generic;
using Zendazo;
using Zalsabex.Client.Models;
using Base;

namespace Zalsabex.Client.Models
{
	public class Notifications : IDataSource
	{
		bool		_updated;

		/// <summary>
		/// The root argument is neither stored nor used.
		/// </summary>
		public Notifications(RootBase root)
		{
		}

		public void Add(INotification d)
		{
			_list.Add(d);
			// The list is re-sorted on each add: by NotificationType, then Title, then Subtitle,
			// with null placed before any text, and finally by NotificationId. Equal texts
			// therefore still get a repeatable order.
			_list.Sort((INotification a, INotification b) => {
                try
                {
                    int c;

                    c = a.NotificationType.CompareTo(b.NotificationType);
                    if (c != 0)
                        return c;

                    if (a.Title == null && b.Title != null)
                        return -1;
                    if (a.Title != null && b.Title == null)
                        return 1;
                    if (a.Title != null && b.Title != null) {
                        c = a.Title.CompareTo(b.Title);
                        if (c != 0)
                            return c;
                    }

                    if (a.Subtitle == null && b.Subtitle != null)
                        return -1;
                    if (a.Subtitle != null && b.Subtitle == null)
                        return 1;
                    if (a.Subtitle != null && b.Subtitle != null) {
                        c = a.Subtitle.CompareTo(b.Subtitle);
                        if (c != 0)
                            return c;
                    }

                    return a.NotificationId.CompareTo(b.NotificationId);
                }
                catch (Exception ex) {
                    Log.WriteError(ex.ToString());
                    throw;
                }
            });

			if (d.NotificationType != NotificationType.None)
				_updated = true;

			if (Changed != null)
				Changed(this);
		}

		public void Remove(Guid id)
		{
			for (int i = 0; i < _list.Count; ++i) {
				INotification ii = _list[i];
				if (ii.NotificationId == id) {
					// The notification is dismissed with userinitiated false before it is removed.
					// Only the first match is removed, and an unknown id raises no event.
					ii.Dismiss(false);
					_list.RemoveAt(i);
					if (Changed != null)
						Changed(this);
					return;
				}
			}
		}

		public void MarkUpdated(bool on)
		{
			// Raises Changed even when the flag already had this value.
			_updated = on;
			if (Changed != null)
				Changed(this);
		}

		public bool Updated {
			get { return _updated; }
		}

		/// <summary>
		/// Searches the list in order and returns null when no notification has the id.
		/// </summary>
		public INotification this [Guid id] {
			get {
				for (int i = 0; i < _list.Count; ++i) {
					if (_list[i].NotificationId == id)
						return _list[i];
				}
				return null;
			}
		}

		public event DataSourceChangedDelegate Changed;
		readonly List<INotification>	_list = new List<INotification>();

		object IDataSource.this [int idx] {
			get { return _list[idx]; }
		}

		public INotification this [int idx] {
			get { return _list[idx]; }
		}

		public int Count {
			get { return _list.Count; }
		}
	}

  public class ErrorEvent : INotification
  {
    System.Guid _id;
    string _title;
    string _subtitle;
    string _statustext;

    public NotificationType NotificationType { get { return NotificationType.Error; } }
    public System.Guid NotificationId { get { return _id; } }

    public ErrorEvent()
    {
      // Each instance gets a fresh Guid, which is what Remove and the Guid indexer match on.
      _id = Guid.NewGuid();
    }

    public string Title {
      get { return _title; }
      set { _title = value; if (Changed != null) Changed(this); }
    }
    public string Subtitle {
      get { return _subtitle; }
      set { _subtitle = value; if (Changed != null) Changed(this); }
    }
    public string StatusText {
      get { return _statustext; }
      set { _statustext = value; if (Changed != null) Changed(this); }
    }

    public bool Dismissable { get { return true; } }
    public bool Started     { get { return false; } }
    public bool Finished    { get { return false; } }
    public double? Percent  { get { return null; } }

    public string Button1Text { get { return null; } }
    public string Button2Text { get { return null; } }
    public void Dismiss(bool userinitiated)
    {
    }
    public void Button1() {
    }
    public void Button2() {

    }
    public event Callback<INotification> Changed;
  }

	[Extension(typeof(Notifications))]
	[ExposeProperty("count", "Count")]
	[ExposeMethod("mark_updated", "MarkUpdated")]
	[ExposeProperty("updated", "Updated")]
	public static class brooexposure_Notifications
	{
		public static void method_remove(Notifications evs, INotification ev)
		{
			// Removes by the notification's id, so passing one that is not in the list changes
			// nothing.
			evs.Remove(ev.NotificationId);
		}
	}

	[Extension(typeof(INotification))]
	[ExposeProperty("notification_id", "NotificationId")]
	[ExposeProperty("title", "Title")]
	[ExposeProperty("subtitle", "Subtitle")]
	[ExposeProperty("status_text", "StatusText")]
	[ExposeProperty("dismissable", "Dismissable")]
	[ExposeProperty("started", "Started")]
	[ExposeProperty("finished", "Finished")]
	[ExposeProperty("percent", "Percent")]
	[ExposeProperty("button1_text", "Button1Text")]
	[ExposeProperty("button2_text", "Button2Text")]
	[ExposeMethod("button1", "Button1")]
	[ExposeMethod("button2", "Button2")]
	public static class brooexposure_INotification
	{
		public static void method_dismiss(INotification ev)
		{
			// Passes true, whereas Notifications.Remove dismisses with false.
			ev.Dismiss(true);
		}

		public static string property_get_notification_type(INotification ee)
		{
			// Gives the enum name in lower case, so NotificationType.Error becomes "error".
			return ee.NotificationType.ToString().ToLower();
		}
	}
}
