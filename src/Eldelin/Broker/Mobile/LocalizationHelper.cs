/*
 * Keeps the Context passed to its constructor in a private field for the lifetime of the object.
 */
using System.Runtime.CompilerServices;
using CalriRio;
using Eldelin.Audio;
using Eldelin.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex;

namespace Eldelin.Broker.Mobile
{
    public class LocalizationHelper
    {
        Context _context;
        public LocalizationHelper (Context cx)
        {
            _context = cx;
        }
    }
}
