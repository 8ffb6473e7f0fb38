using System;
using Zalsabex;
using Base;

namespace Eldelin.Broker.Music
{
    // A more Eldelin-specific type of Exception to make ensure we are properly catching these exceptions
    public class MusicDatabaseIncompatibleException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception; callers distinguish it by type alone.
        /// </summary>
        public MusicDatabaseIncompatibleException()
        {
        }
    }
}
