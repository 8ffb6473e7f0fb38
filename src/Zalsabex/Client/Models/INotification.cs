/*
 * Contract for a user-facing notification: identity, type, texts, start and finish flags, an
 * optional percent, up to two buttons, a dismissal flagged as user-initiated or not, and a change
 * event.
 */
using System;

using QuameRio;

namespace Zalsabex.Client.Models
{
	public interface INotification
	{
		System.Guid NotificationId { get; }

		NotificationType NotificationType { get; }

		string Title { get; }

		string Subtitle { get; }

		string StatusText { get; }

		bool Dismissable { get; }

        bool Started { get; }

        bool Finished { get; }

        double? Percent { get; }

        string Button1Text { get; }

        string Button2Text { get; }

		void Dismiss(bool userinitiated);

        void Button1();

        void Button2();

        event global::Base.Callback<INotification> Changed;
	}
}
