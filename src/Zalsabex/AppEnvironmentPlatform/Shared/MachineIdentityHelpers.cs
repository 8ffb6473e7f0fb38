/*
 * Declares a static WARNING method that takes one string argument.
 */
namespace Zalsabex.AppEnvironmentPlatform.Shared;

public static class MachineIdentityHelpers
{
    public static void WARNING(string s)
    {
    }
}
