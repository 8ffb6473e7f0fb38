/*
 * Abstract base for request processors built on SharedObject with the self-referencing T
 * parameter; Init is an empty virtual hook for subclasses.
 */
using System.Windows;
using Eldelin.Broker.Objects;
using Eldelin.Concurrency;
using Eldelin.Core;
using Eldelin.Msg.Common;
using Eldelin.ServiceBase;
using DomainEndpoint = Eldelin.Remoting.DomainEndpoint;
using Eldelin.SharedNode.Core;

namespace Eldelin.Broker
{
	public abstract class SharedRequestProcessor<T, THREAD> : SharedObject<T, THREAD> where T : SharedRequestProcessor<T, THREAD>
	{
		public virtual void Init()
		{
		}
	}
}
