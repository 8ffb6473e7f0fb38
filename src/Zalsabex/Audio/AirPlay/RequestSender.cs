/*
 * Groups five strings describing a request's sender into one immutable value.
 */
using System.Net.Sockets;

namespace Zalsabex.Audio.AirPlay
{
    readonly record struct RequestSender(string ClientInstance, string DacpId, string ActiveRemote, string UserAgent, string SenderName);
}
