/*
 * Defines update settings and states plus an interface that reports update status, progress,
 * versions and change log and offers check, install and relaunch commands.
 */
namespace Zalsabex.Broker.Api
{
public enum UpdateMode
{
    AutoCompatible,
    AutoAlways,
    AskAlways
}

public enum UpdateStatus
{
    UpToDate,
    Checking,
    Downloading,
    Installing,
    Available,
    Pending,
    Error,
    LanguageDownloading,
    LanguageInstalling,
    LanguageError,
    /// <summary>
    /// The other statuses run from 0 to 9, so the explicit 999 keeps Indeterminate well apart from
    /// them.
    /// </summary>
    Indeterminate=999
}

[Remoting.ByRef]
public interface Updates
{
    bool IsSupported { get; }

    bool WasJustUpdated { get; }
    
    UpdateStatus Status { get; }
    /// <summary>
    /// Nullable, so a caller must handle the case with no progress figure.
    /// </summary>
    int? Progress { get; }

    bool HasChangeLog { get; }
    void GetChangeLog(Base.ResultCallback<string> cb_result);        
    
    Version CurrentVersion { get; }    

    Version AvailableVersion { get; }
    
    bool IsDisabled { get; }
    
    void CheckForUpdates();
    void DownloadAndInstall();
    void DownloadAndInstallAndRelaunch();
    void Relaunch();

    event System.Action<Updates> Changed;
}
}
