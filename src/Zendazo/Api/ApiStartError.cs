using System;
using System.Net;
using System.Net.Sockets;

namespace Zendazo.Api
{
    /// <summary>
    /// Turns an HttpEditorApi listen-start failure into a message a human can act on.
    /// A bind collision with VelneNia or another HttpListener owner must say what
    /// collided and where to go, not dump the raw .NET exception text.
    /// </summary>
    public static class ApiStartError
    {
        private static string PortInUse(int port)
        {
            return "Port " + port + " is already in use by another program (possibly VelneNia). "
                + "Pick a different port in Settings → Quill API, or close the other program.";
        }

        public static string Describe(Exception ex, int port)
        {
            // One level of InnerException is unwrapped, because the listener failure may arrive
            // wrapped. Deeper nesting falls through to the generic message.
            HttpListenerException he = ex as HttpListenerException ?? ex.InnerException as HttpListenerException;
            if (he != null)
            {
                switch (he.ErrorCode)
                {
                    // Both of these codes describe a port another listener already holds, so they
                    // share the same port-in-use text.
                    case 183: // ERROR_ALREADY_EXISTS — prefix reservation held by a live listener
                    case 32:  // ERROR_SHARING_VIOLATION — wildcard-port overlap, typically VelneNia
                        return PortInUse(port);
                    // The netsh hint names localhost only, matching the prefix the message
                    // suggests reserving.
                    case 5:   // ERROR_ACCESS_DENIED
                        return "Windows denied permission to listen on port " + port + ". "
                            + "Pick a different port in Settings → Quill API, or add a URL "
                            + "reservation (netsh http add urlacl url=http://localhost:" + port + "/).";
                }
            }
            // Socket-level binds report a port collision differently, so the same friendly text is
            // produced here as well.
            SocketException se = ex as SocketException ?? ex.InnerException as SocketException;
            if (se != null && se.SocketErrorCode == SocketError.AddressAlreadyInUse)
                return PortInUse(port);
            // Any other failure keeps the raw exception message, so the port still appears with
            // the underlying cause.
            return "Couldn't start the API on port " + port + ": " + ex.Message;
        }
    }
}
