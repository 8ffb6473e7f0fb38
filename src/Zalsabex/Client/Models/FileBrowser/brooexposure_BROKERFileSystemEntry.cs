/*
 * Exposes broker file system entry properties to a host under snake_case names through attributes.
 * It also adds a computed list of path components, split from the display path on both slash
 * kinds.
 */
using System;
using System.Collections.Generic;

using System.Web;
using Base;
using Zendazo;
using QuameRio;
using Zalsabex.Client.Models.FileBrowser;



namespace Zalsabex.Client.Models.FileBrowser
{
    [ExtensionAttribute(typeof(Zalsabex.Broker.Api.FileSystemEntry))]
    [ExposePropertyAttribute("drive", "Drive")]
    [ExposePropertyAttribute("display_path", "DisplayPath")]
    [ExposePropertyAttribute("name", "Name")]
    [ExposePropertyAttribute("size", "Size")]
    [ExposePropertyAttribute("is_directory", "IsDirectory")]
    [ExposePropertyAttribute("is_root", "IsRoot")]
    [ExposePropertyAttribute("is_read_only", "IsReadOnly")]
    
    public static class brooexposure_BROKERFileSystemEntry
    {
        static readonly char[] _slashes = new char[] { '/', '\\' };
        
        /// <summary>
        /// Empty segments are dropped: "/Music//Rock/" gives "Music" and "Rock", and a path made
        /// only of slashes gives an empty list.
        /// </summary>
        public static IList<string> property_get_path_components(Zalsabex.Broker.Api.FileSystemEntry e)
        {
            return new List<string>(e.DisplayPath.Split(_slashes, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
