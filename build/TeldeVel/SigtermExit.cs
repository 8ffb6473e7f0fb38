// SIGTERM ends the server through the runtime's normal shutdown (Environment.Exit), so its
// ProcessExit handlers run and log, as a Windows service stop does. The runtime on Linux ends the
// process on SIGTERM without them.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TeldeVel
{
    static class SigtermExit
    {
        static PosixSignalRegistration _registration;

        [ModuleInitializer]
        internal static void Install()
        {
            _registration = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                Environment.Exit(128 + 15);
            });
        }
    }
}
