/*
 * Kinds of drive source: local, remote, Dropbox and network share.
 */
using QuameRio;
using Zalsabex.Broker.Api;
using Zalsabex.FileSystem;
using System.IO;
using System.Security.AccessControl;

namespace Eldelin.Client.Models.FileBrowser
{
    public enum DriveType
    {
        Local,
        Remote,
        Dropbox,
        Share,
    }
}
