using System;
using Base;
using Zalsabex;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Core.Audio;
using Zalsabex.Platform.Tools;
using Zalsabex.ServiceProxies.MetadataService2;

namespace Eldelin.Broker.Transport
{
  #region Exceptions
  //////////////////////////////////////////////////////////////////////////
  // Exceptions

  internal class JalvonoSourceAllocationFailedException : Exception
  {
    /// <summary>
    /// Thrown when allocating a Jalvono source fails; it carries no message or inner exception.
    /// </summary>
    public JalvonoSourceAllocationFailedException()
    {
    }
  }
  #endregion
}
