/*
 * Exposes FileSystemEntry properties under snake-case names through Zendazo attributes, and adds a
 * path-components getter.
 */
namespace Eldelin.Client.Models.FileBrowser
{
    using System.Collections.Generic;
    using System;
    using Zalsabex.Broker.Api;

    [Zendazo.ExposeProperty("drive", "Drive")]
    [Zendazo.ExposeProperty("display_path", "DisplayPath")]
    [Zendazo.ExposeProperty("name", "Name")]
    [Zendazo.ExposeProperty("size", "Size")]
    [Zendazo.ExposeProperty("is_directory", "IsDirectory")]
    [Zendazo.ExposeProperty("is_root", "IsRoot")]
    [Zendazo.ExposeProperty("is_read_only", "IsReadOnly")]
    [Zendazo.Extension(typeof(FileSystemEntry))]    
    public static class brooexposure_BROKERFileSystemEntry
    {        
        /// <summary>
        /// Splits on both slash kinds and drops empty pieces, so "/Music//Jazz/" and "\Music\Jazz"
        /// both give ["Music", "Jazz"], and "/" gives an empty list.
        /// </summary>
        public static IList<string> property_get_path_components(FileSystemEntry e)
        {
            return new List<string>(e.DisplayPath.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }

}
