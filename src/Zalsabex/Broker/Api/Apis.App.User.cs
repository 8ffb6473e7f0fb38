/*
 * Plain by-value data carriers for creating a profile, editing a profile and editing an account;
 * they only hold the values and do no checks of their own.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    [ByVal]
    public sealed class ProfileCreate
    {
        public string Name { get; set; }

        public string BirthDate { get; set; }

        public byte[] Image { get; set; }

        public string ScrobblerToken { get; set; }

        public string ListenBrainzToken { get; set; }

        public string FacebookAuth { get; set; }

        public string TwitterAuth { get; set; }
    }

    [ByVal]
    public sealed class ProfileEdit
    {
        public string Name { get; set; }

        /// <summary>
        /// Removal of the image is carried by its own flag beside Image; nothing in this class ties
        /// the two together, so both can be set at once.
        /// </summary>
        public bool RemoveImage { get; set; }

        public byte[] Image { get; set; }

        public bool RemoveBirthDate { get; set; }

        public string BirthDate { get; set; }

        public string ScrobblerToken { get; set; }

        public string ListenBrainzToken { get; set; }

        public string FacebookAuth { get; set; }

        public string TwitterAuth { get; set; }
    }

    [ByVal]
    public sealed class AccountEdit
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }

        /// <summary>
        /// Nullable, so an edit can carry no value at all for this setting rather than being forced
        /// to true or false.
        /// </summary>
        public bool? JoinMailingList { get; set; }
    }
}
