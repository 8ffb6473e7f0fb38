/*
 * Walks an AccountToken through its generation slot: a login generation is begun, the token is
 * installed under it, and the generation is cleared. A refresh then starts, and an Unauthorized
 * reply for the same token is applied. The reply must log the user out and clear the token, and
 * the earlier refresh ticket must then fail to install a new value.
 */
using Base;
using Zalsabex.Broker;
using Xunit;

namespace Zalsabex.Tests.Broker
{
    public class AccountTokenClearTests
    {
        [Fact]
        public void UnauthorizedReply_ClearsTheToken_AndARefreshInFlightCannotReinstallIt()
        {
            var logins = new GenerationSlot<object>();
            var login = new object();
            logins.Begin(login);
            var token = new AccountToken<object>(logins);
            Assert.True(token.Install(login, "token-1"));
            logins.Clear(login);

            var ticket = token.BeginRefresh();
            bool loggedout = false;
            // The final delegate does nothing; only the logout callback is observed.
            AccountErrorStatus.Apply(token, "token-1", Status.Unauthorized, () => loggedout = true, () => { });

            Assert.True(loggedout);
            Assert.False(token.Reinstall(ticket, "token-2"));
            Assert.Null(token.Value);
        }
    }
}
