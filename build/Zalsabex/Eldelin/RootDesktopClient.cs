/*
 * Extends RootDesktop with an Import object that is built around this desktop and exposed to
 * scripts under the global name "import".
 */
using Eldelin.Client;
using Eldelin.Client.Models;
using Zendazo;
using Broo.Math;
using QuameRio;

namespace Eldelin {
    public class RootDesktopClient : RootDesktop {
        public Import Import;
        public RootDesktopClient(string branding, Window w, Engine e, LoadContext lc)
        : base(branding, w, e, lc) {
            Import = new Import(this);
            LoadContext.BrooContext.GlobalScope.Set("import", Import);
        }
    }
}
