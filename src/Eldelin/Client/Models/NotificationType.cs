/*
 * Notification kinds: ongoing, progress, info and error.
 */
namespace Eldelin.Client.Models
{

    public enum NotificationType
    {
        OnGoing,
        Progress,
        Info,
        Error
    }

}
