/*
 * Brings a stored membership flag in line with the wanted state and reports the transition: Join
 * when the flag turns true, Leave when it turns false, and None when it is unchanged.
 */
namespace Zalsabex.Broker.Music
{
    internal static class MembershipLatch
    {
        public static MembershipChange Reconcile(ref bool member, bool should)
        {
            if (member == should)
                return MembershipChange.None;

            member = should;
            return should ? MembershipChange.Join : MembershipChange.Leave;
        }
    }

    internal struct MembershipFlag
    {
        private bool _member;

        public bool IsMember { get { return _member; } }

        public static MembershipChange Reconcile(ref MembershipFlag flag, bool should)
        {
            return MembershipLatch.Reconcile(ref flag._member, should);
        }
    }
}
