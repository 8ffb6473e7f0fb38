/*
 * Contract for a user notification: an id and a type, three text lines, an optional progress
 * percent, up to two buttons with labels, and dismissal. Started and Finished report its
 * lifecycle, and Changed passes the notification itself to handlers.
 */
using System;
using Base;

namespace Eldelin.Client.Models
{
    public interface INotification 
    {
        Guid                            NotificationId { get; }
        NotificationType                NotificationType { get; }

        string                          Title { get; }
        string                          Subtitle { get; }
        string                          StatusText { get; }        

        bool                            Dismissable { get; }

        void                            Dismiss(bool userinitiated);

        bool                            Started { get; }
        bool                            Finished { get; }

        /// <summary>
        /// A null value means no percentage is reported.
        /// </summary>
        double?                         Percent { get; }

        string                          Button1Text { get; }
        string                          Button2Text { get; }

        void                            Button1();
        void                            Button2();

        event Callback<INotification>   Changed;
    }
}
