/*
 * Exposes the display and operating system versions a broker advertises.
 */
namespace Zalsabex.Broker.Distributed {
    internal interface IAdvertisedVersions {
        string DisplayVersion { get; }
        string OSVersion { get; }
    }
}
