using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Base;

namespace Zalsabex
{
    /// <summary>
    /// Provides unified access to the platform implementations needed by the
    /// <c>Base</c> assembly. Eliminates explicit dependency injection by
    /// resolving implementations from the registry.
    /// </summary>
    public class AppEnvironmentAccess : Platform.PlatformAccessResolver<AppEnvironmentAccess>, Platform.IPlatformAccess<AppEnvironmentAccess>
    {
        private readonly IAppEnvironment _appEnvironment;
        private readonly ISystemInfo _systemInfo;
        private readonly IProcessExit _processExit;
        private readonly IMachineIdentity _machineIdentity;
        private readonly IUpdateInstaller _updateInstaller;

        /// <summary>Initializes a new instance with the given implementations.</summary>
        public AppEnvironmentAccess(IAppEnvironment appEnvironment, ISystemInfo systemInfo, IProcessExit processExit, IMachineIdentity machineIdentity, IUpdateInstaller updateInstaller)
        {
            _appEnvironment = appEnvironment;
            _systemInfo = systemInfo;
            _processExit = processExit;
            _machineIdentity = machineIdentity;
            _updateInstaller = updateInstaller;
        }

        /// <summary>Creates an instance from a container.</summary>
        static AppEnvironmentAccess Platform.IPlatformAccess<AppEnvironmentAccess>.Create(Platform.IContainer container)
            => new AppEnvironmentAccess(
                container.Resolve<IAppEnvironment>(),
                container.Resolve<ISystemInfo>(),
                container.Resolve<IProcessExit>(),
                container.Resolve<IMachineIdentity>(),
                container.Resolve<IUpdateInstaller>()
            );

        /// <summary>Gets the current implementation of <see cref="IAppEnvironment"/>.</summary>
        public static IAppEnvironment AppEnvironment => Instance._appEnvironment;

        /// <summary>Gets the current implementation of <see cref="ISystemInfo"/>.</summary>
        public static ISystemInfo SystemInfo => Instance._systemInfo;

        /// <summary>Gets the current implementation of <see cref="IProcessExit"/>.</summary>
        public static IProcessExit ProcessExit => Instance._processExit;

        /// <summary>Gets the current implementation of <see cref="IMachineIdentity"/>.</summary>
        public static IMachineIdentity MachineIdentity => Instance._machineIdentity;

        /// <summary>Gets the current implementation of <see cref="IUpdateInstaller"/>.</summary>
        public static IUpdateInstaller UpdateInstaller => Instance._updateInstaller;
    }

    /// <summary>
    /// Provides access to application environment information.
    /// </summary>
    public interface IAppEnvironment
    {
        /// <summary>Gets the application startup path.</summary>
        string ApplicationStartupPath { get; }

        /// <summary>Gets the full path to the application startup executable.</summary>
        string ApplicationStartupExePath { get; }

        /// <summary>Gets the private bin paths.</summary>
        string[] PrivateBinPaths { get; }

        /// <summary>Gets the resource search paths.</summary>
        string[] ResourceSearchPaths { get; }

        /// <summary>Gets whether the dev environment marker is present.</summary>
        bool IsDevMarkerPresent { get; }

        /// <summary>Gets the local application data directory.</summary>
        /// <param name="appdir_dir">The application directory name.</param>
        /// <returns>The local application data directory path.</returns>
        string GetLocalApplicationDataDirectory(string appdir_dir);

        /// <summary>Gets the desktop directory.</summary>
        string DesktopDirectory { get; }

        /// <summary>Gets the temporary directory path.</summary>
        string TempPath { get; }

        /// <summary>
        /// Reads the contents of a resource file as text.
        /// </summary>
        /// <param name="filename">The filename to search for in resource paths.</param>
        /// <returns>The file contents as text, or <c>null</c> if not found.</returns>
        string ReadResourceText(string filename);

        /// <summary>
        /// The full embedded-resource name of the platform's version asset.
        /// </summary>
        string VersionAssetName { get; }

        /// <summary>
        /// Opens an embedded resource stream by its full dotted name.
        /// </summary>
        Stream OpenAssetStream(string assetName);

        /// <summary>
        /// Creates the console logger, optionally with platform-specific
        /// color output.
        /// </summary>
        /// <param name="color">True to enable platform-specific color.</param>
        /// <returns>The console log writer.</returns>
        ILogWriter CreateConsoleLogWriter(bool color);

        /// <summary>
        /// Creates the log file companion.
        /// </summary>
        /// <returns>The log file companion.</returns>
        ILogWriter CreateLogFileCompanion();
    }

    /// <summary>
    /// Provides machine identity queries.
    /// </summary>
    public interface IMachineIdentity
    {
        /// <summary>
        /// Gets the OS-level machine identifier.
        /// </summary>
        /// <returns>The machine identifier, or <c>null</c> if unavailable.</returns>
        Nullable<System.Guid> GetOSIdentifier();

        /// <summary>
        /// Reads a user-stored identifier (e.g. address or GUID string)
        /// from platform persistent storage.
        /// </summary>
        /// <returns>The stored identifier.</returns>
        string ReadStoredIdentifier();

        /// <summary>
        /// Writes a user-stored identifier to platform persistent storage.
        /// </summary>
        /// <param name="addressOrGuid">The address or GUID to store.</param>
        void WriteStoredIdentifier(string addressOrGuid);

        /// <summary>
        /// Gets the host's physical network addresses.
        /// </summary>
        /// <returns>The physical addresses.</returns>
        IEnumerable<string> GetPhysicalAddresses();
    }

    /// <summary>
    /// Provides access to process exit behavior.
    /// </summary>
    public interface IProcessExit
    {
        /// <summary>
        /// Terminates the current process.
        /// </summary>
        /// <param name="code">The process exit code.</param>
        [System.Diagnostics.CodeAnalysis.DoesNotReturn]
        void Exit(int code);
    }

    /// <summary>
    /// Provides system information.
    /// </summary>
    public interface ISystemInfo
    {
        /// <summary>Gets the machine (host) name.</summary>
        string MachineName { get; }

        /// <summary>Gets the OS version description.</summary>
        string OSVersion { get; }

        /// <summary>Gets the platform tag for discovery and update queries.</summary>
        string Platform { get; }

        /// <summary>
        /// True if the host is a NAS appliance.
        /// </summary>
        bool IsNas { get; }
    }

    /// <summary>
    /// Platform update installation services.
    /// </summary>
    public interface IUpdateInstaller
    {
        /// <summary>Gets the default download directory for updates.</summary>
        string DownloadDirectory { get; }

        /// <summary>Queries whether a platform update is available.</summary>
        /// <param name="platform">The platform identifier.</param>
        /// <returns>The query response.</returns>
        string QueryPlatform(string platform);

        /// <summary>
        /// True if the installer removes older versions.
        /// </summary>
        bool SweepsOldVersions { get; }

        /// <summary>
        /// True if an update lock is already held by this process.
        /// </summary>
        bool IsUpdateLockHeld { get; }

        /// <summary>Acquires an update lock.</summary>
        /// <returns>A <see cref="Base.Result"/> indicating success or failure.</returns>
        Result AcquireUpdateLock();

        /// <summary>Releases an update lock.</summary>
        void ReleaseUpdateLock();

        /// <summary>Installs an update.</summary>
        /// <param name="type">The type of update to install.</param>
        /// <param name="pathOnDisk">The filesystem path to the update file.</param>
        /// <param name="product">The product identifier.</param>
        /// <param name="refusal">Set to the reason when the install is refused.</param>
        /// <returns>The install result code.</returns>
        int Install(Eldelin.UpdateType type, string pathOnDisk, string product, out Exception refusal);
    }
}
namespace Eldelin
{
    /// <summary>
    /// Kinds of updates that can be installed.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Numeric values may be stored or sent elsewhere; keep the existing numbers when adding
        /// members.
        /// </summary>
        Zalsabex = 0,
        Jalvono = 1,
        ZalsabexBox = 2,
        ZalsabexBox2 = 3,
        ZalsabexBridge = 4,
        Vendor = 5,
        NAS = 6,
        Vendor2 = 7,
        Full = 8,
        Browserware = 9,
    }
}
