/*
 * Bundles seven file-system services into one object: disk space, volumes, I/O error
 * classification, directory watchers, host file system, CIFS host and directory scanning. Static
 * properties expose each service by reading it from the shared Instance, which is inherited from
 * PlatformAccessResolver. The static Create builds that object by resolving every service from a
 * container.
 */
using Zalsabex.Platform;

namespace Zalsabex.FileSystem;

public class FileSystemAccess : PlatformAccessResolver<FileSystemAccess>, IPlatformAccess<FileSystemAccess>
{
    private readonly IDiskSpace _diskSpace;
    private readonly IVolumeSource _volumeSource;
    private readonly IIoErrorClassifier _ioErrorClassifier;
    private readonly IDirectoryWatcherFactory _directoryWatcherFactory;
    private readonly IHostFileSystem _hostFileSystem;
    private readonly ICIFSHost _CIFSHost;
    private readonly IDirectoryScanner _directoryScanner;

    /// <summary>
    /// Stores each service as given; no argument is checked for null.
    /// </summary>
    public FileSystemAccess(IDiskSpace diskSpace, IVolumeSource volumeSource, IIoErrorClassifier ioErrorClassifier,
        IDirectoryWatcherFactory directoryWatcherFactory, IHostFileSystem hostFileSystem, ICIFSHost CIFSHost, IDirectoryScanner directoryScanner)
    {
        _diskSpace = diskSpace;
        _volumeSource = volumeSource;
        _ioErrorClassifier = ioErrorClassifier;
        _directoryWatcherFactory = directoryWatcherFactory;
        _hostFileSystem = hostFileSystem;
        _CIFSHost = CIFSHost;
        _directoryScanner = directoryScanner;
    }

    /// <summary>
    /// This is a static interface member, so the type itself supplies the factory. Services are
    /// resolved in the constructor's parameter order.
    /// </summary>
    static FileSystemAccess IPlatformAccess<FileSystemAccess>.Create(IContainer container)
    {
        return new FileSystemAccess(
            container.Resolve<IDiskSpace>(),
            container.Resolve<IVolumeSource>(),
            container.Resolve<IIoErrorClassifier>(),
            container.Resolve<IDirectoryWatcherFactory>(),
            container.Resolve<IHostFileSystem>(),
            container.Resolve<ICIFSHost>(),
            container.Resolve<IDirectoryScanner>()
        );
    }

    /// <summary>
    /// Every getter below goes through Instance, so whatever Instance does when nothing is set
    /// applies to all seven.
    /// </summary>
    public static IDiskSpace DiskSpace
    {
        get { return Instance._diskSpace; }
    }
    
    public static IVolumeSource VolumeSource
    {
        get { return Instance._volumeSource; }
    }

    public static IIoErrorClassifier IoErrorClassifier
    {
        get { return Instance._ioErrorClassifier; }
    }

    public static IDirectoryWatcherFactory DirectoryWatcherFactory
    {
        get { return Instance._directoryWatcherFactory; }
    }
    
    public static IHostFileSystem HostFileSystem
    {
        get { return Instance._hostFileSystem; }
    }
    
    public static ICIFSHost CIFSHost
    {
        get { return Instance._CIFSHost; } 
    }

    public static IDirectoryScanner DirectoryScanner
    {
        get { return Instance._directoryScanner; }
    }
}
