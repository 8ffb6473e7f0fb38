/*
 * Carries a profile and two flags for collecting playable tracks; ProfileId gives Sooid.Empty when
 * no profile is set.
 */
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
    public class TagAccumulateSwimParameters
    {
        public Profile Profile;
        public bool AllowDupes;
        public bool AllowBanned;

        public Sooid ProfileId
        {
            get
            {
                if(Profile==null)
                {
                    return Sooid.Empty;
                }
                return Profile.ProfileId;
            }
        }
    }
}
