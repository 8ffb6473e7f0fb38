/*
 * Declares mobile enums for priority, quality and index mode. In Quality, Default aliases
 * Original. Also declares delegates that build a page item asynchronously or turn a page error
 * into one.
 */
using System.Threading.Tasks;
using Base;
using Zalsabex.ServiceProxies.MelveTro;
using Zalsabex.Broker.Mobile;

namespace Eldelin.Broker.Mobile {
    public enum Priority { First, Default, Last }
    internal enum Quality { Original, CD, LossyHigh, Lossy, Default=Original }

    public enum IndexMode { None, Date, Alpha }

    public delegate Task<PageItem> BuildFunction();
    public delegate PageItem OnErrorFunction(PageException err);
}
