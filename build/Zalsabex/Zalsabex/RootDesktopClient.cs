/*
 * Extends the desktop root with an Import object built around this instance, and publishes that
 * object as "import" in LoadContext.BrooContext's global scope.
 */
using QuameRio;
using Zalsabex.Client;
using Zalsabex.Client.Models;

namespace Zalsabex
{
    public class RootDesktopClient : Zalsabex.Client.RootDesktop
    {
        public Import Import;

        public RootDesktopClient(string branding, Window w, Engine e, LoadContext lc) : base(branding, w, e, lc)
        {
            Import = new Import(this);
            LoadContext.BrooContext.GlobalScope.Set("import", Import);
        }


    }

}
