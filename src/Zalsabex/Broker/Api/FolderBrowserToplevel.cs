using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;


namespace Zalsabex.Broker.Api {
    [ByRef]
     public interface FolderBrowserToplevel  {

        /// <summary>
        ///  List of root Folder instances available for import in user's files
        /// </summary>
        DataList<Folder>           RootFolders {      get; }

        /// <summary>
        /// Same Folder type as RootFolders, so a favorite can be browsed exactly like a root.
        /// </summary>
        DataList<Folder>           FavoriteFolders {      get; }

        /// <summary>
        /// Releases this by-reference object on the broker; without it the browser stays alive and
        /// keeps raising Changed.
        /// </summary>
        void Discard();

        /// <summary>
        /// Raised with this instance whenever RootFolders or FavoriteFolders changes.
        /// </summary>
        event Action<FolderBrowserToplevel> Changed;
    }
}
