/*
 * Creates InternetChannelMedia for radio channels, either by looking a channel up or from stored
 * data. Every media it creates shares one Proxy, whose request timeout is set to 300 seconds.
 */
using System;

using Base;
using MusicDb;
using Zalsabex;
using Eldelin.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Core.ZalsabexAccount;
using Eldelin.Broker.Radio;
using Eldelin.Broker.Transport;
using Eldelin.Concurrency;
using Eldelin.Msg.Common;
using Eldelin.Msg.Mpds;
using Zalsabex.ServiceProxies.InternetRadioService;

namespace Eldelin.Broker.Transport.Radio;

public class PlaybackManager : Eldelin.Broker.PlaybackManager {
    readonly internal State _state;
    private readonly Proxy _proxy;

    internal PlaybackManager(State state) {
        _state = state;
        _proxy = new Proxy();
        _proxy.RequestTimeout = TimeSpan.FromSeconds(300);
    }

    /// <summary>
    /// Sooid type bytes of the channels this manager handles; a new array is returned on each call.
    /// </summary>
    public override byte[] ChannelSooidTypes {
        get {
            return new byte[] { 51, 34, 37 };
        }
    }

    /// <summary>
    /// The lookup runs through SharedState&lt;MediaThread&gt;.Post, and both success and failure go
    /// back through clientcx.Post so cb_result runs in the caller's client context.
    /// </summary>
    public override void CreateChannel(Sooid profileid, long tinymediaid, ResultCallback<ChannelMedia> cb_result) {
        SharedState<MediaThread>.Post(new Action<ClientContext>(clientcx => {
            var channelsooid = TinySooid.Get(tinymediaid);
            _state.Radio.GetChannel(channelsooid, new ResultCallback<Eldelin.Broker.Api.Channel>(result => {
                if (result.IsSuccess) {
                    var media = new InternetChannelMedia(_state, _proxy, (Eldelin.Broker.Radio.Channel) result.Value, channelsooid);
                    clientcx.Post(() => {
                        cb_result(new Result<ChannelMedia>(media));
                    });
                } else {
                    clientcx.Post(() => {
                        cb_result(new Result<ChannelMedia>(result));
                    });
                }
            }));
        }));
    }

    /// <summary>
    /// A too-slow stream only raises a warning alert for the zone.
    /// </summary>
    public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info) {
        _state.Alert(new Alert(AlertType.Warning, "Radio", "radio_network_error", null, zone.ZoneId));
    }

    public override ChannelMedia DeserializeChannel(ChannelMediaData media) {
        return new InternetChannelMedia(_state, _proxy, media);
    }
}
