/*
 * Declares the zalsabex.client.sentry group with one string, the Sentry DSN for the desktop
 * client, whose default is the property body.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.client.sentry")]
public interface IClientSentryBits : ITypedBitGroup
{
    [Bit("[INFERRED] The Sentry DSN for the Zalsabex desktop client. Not read: Sentry crash reporting was removed, so this value has no effect.")]
    public string Dsn => "https://YOUR_SENTRY_KEY@monitoring.example/4";
}
