/*
 * Supplies shared defaults for an application environment, deriving folders, resource search paths
 * and asset access from the startup directory. Subclasses supply the startup path, the desktop
 * folder and the local data folder. PrivateBinPaths reads probing paths from an XML config file
 * next to the executable, named after it with ".config" appended. ResourceSearchPaths puts the
 * startup directory ahead of those paths. Asset and resource reads return null when the file is
 * absent rather than throwing.
 */
using System.Xml;
using Base;

namespace Zalsabex.AppEnvironmentPlatform.Shared;

public abstract class AppEnvironmentBase : IAppEnvironment
{
    protected AppEnvironmentBase() { }

    public abstract string ApplicationStartupPath { get; }
    public virtual string ApplicationStartupExePath => Environment.ProcessPath;
    public abstract string DesktopDirectory { get; }

    public virtual string[] PrivateBinPaths
    {
        get
        {
            // For an executable at "/opt/app/run", the file looked for is "/opt/app/run.config";
            // without it there are no private bin paths.
            var configFile = ApplicationStartupExePath + ".config";
            if (configFile is null || !File.Exists(configFile))
                return Array.Empty<string>();
            return ParseProbingPaths(configFile).ToArray();
        }
    }

    private static readonly char[] _probingpathseparators = [';'];

    /// <summary>
    /// Finds every probing element in the assembly-binding namespace anywhere in the document and
    /// splits each privatePath on ';', dropping empty entries. For example, privatePath "lib;
    /// plugins;" yields ApplicationStartupPath joined with "lib" and with "plugins", because each
    /// part is trimmed before combining.
    /// </summary>
    protected List<string> ParseProbingPaths(string configfile)
    {
        var doc = new XmlDocument();
        doc.Load(configfile);
        var nsmgr = new XmlNamespaceManager(doc.NameTable);
        nsmgr.AddNamespace("ns", "urn:schemas-microsoft-com:asm.v1");
        var probingpaths =
            from XmlNode node in doc.SelectNodes("//ns:probing", nsmgr)!
            from attrvalue in node.Attributes!["privatePath"]!.Value.Split(_probingpathseparators, StringSplitOptions.RemoveEmptyEntries)
            let probingpath = Path.Combine(ApplicationStartupPath, attrvalue.Trim())
            select probingpath;
        return probingpaths.ToList();
    }

    public virtual string[] ResourceSearchPaths
    {
        get
        {
            var paths = new List<string>(PrivateBinPaths);
            // The startup directory is inserted at index 0, so it is searched before any probing
            // path.
            paths.Insert(0, ApplicationStartupPath);
            return paths.ToArray();
        }
    }

    public virtual bool IsDevMarkerPresent =>
        File.Exists(Path.Combine(ApplicationStartupPath, "isdev"));

    public virtual string TempPath => Path.GetTempPath();

    /// <summary>
    /// Returns null when AppEnvironment.PathForResource gives no path; otherwise it reads the whole
    /// file as text.
    /// </summary>
    public virtual string? ReadResourceText(string filename)
    {
        var path = AppEnvironment.PathForResource(filename, false);
        if (path == null)
            return null;
        return File.ReadAllText(path);
    }

    public virtual string VersionAssetName => "VERSION";

    public virtual Stream? OpenAssetStream(string assetName)
    {
        // This resolves against the static AppEnvironment.ApplicationStartupPath, not this
        // instance's property.
        var path = Path.Combine(AppEnvironment.ApplicationStartupPath, assetName);
        if (!File.Exists(path))
            return null;
        return File.OpenRead(path);
    }

    public abstract string GetLocalApplicationDataDirectory(string appdir_dir);

    public virtual ILogWriter? CreateConsoleLogWriter(bool color)
    {
        // The colour writer is built with a null string argument; without colour a plain console
        // writer is returned.
        return color ? new ColorConsoleLogWriter((string?)null) : new ConsoleLogWriter();
    }

    public virtual ILogWriter? CreateLogFileCompanion()
    {
        return null;
    }
}
