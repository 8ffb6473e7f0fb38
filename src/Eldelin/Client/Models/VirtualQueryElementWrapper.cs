/*
 * Disposable contract for one element's data and its selection flag, with Refresh and a Changed
 * event that passes the wrapper itself.
 */
using System;

namespace Eldelin.Client.Models
{
    public interface VirtualQueryElementWrapper : IDisposable
    {
        bool                                    IsSelected { get; }
        object                                  Data { get; }        

        void                                    Refresh();

        event Action<VirtualQueryElementWrapper>            Changed;
    }
}
