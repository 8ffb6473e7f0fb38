/*
 * Extension methods that read the favorite and banned flags of a track, album or performer for the
 * profile the current account reports. The flags are indexed by profile, and the profile is looked
 * up through the static root instance on every call.
 */
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;

namespace Eldelin.Client.Models
{
    internal static class MigrationExtensions
    {
        public static bool GetIsFavorite(this Track track)
        {
            // RootBase.Instance with its broker, accounts and account must exist before any of
            // these run; a null link in the chain throws NullReferenceException.
            return track.IsFavorite[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
        }
        public static bool GetIsBanned(this Track track)
        {
            return track.IsBanned[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
        }
        public static bool GetIsFavorite(this Album album)
        {
            return album.IsFavorite[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
        }
        public static bool GetIsBanned(this Album album)
        {
            return album.IsBanned[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
        }
        public static bool GetIsFavorite(this Performer performer)
        {
            return performer.IsFavorite[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
        }
        public static bool GetIsBanned(this Performer performer)
        {
            return performer.IsBanned[RootBase.Instance.Broker.Accounts.Account.GetCurrentProfile()];
        }
    }
}
