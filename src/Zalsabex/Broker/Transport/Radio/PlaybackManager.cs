/*
 * Creates and restores internet radio channel media for the broker. All media it builds share one
 * service proxy with a 300-second request timeout. CreateChannel resolves the channel on the media
 * thread and hands the result back on the caller's context. DeserializeChannel rebuilds media from
 * stored data without an original channel id.
 */
using Zalsabex.Concurrency;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Radio;
using Zalsabex.ServiceProxies.InternetRadioService;
using System;
using Eldelin.Broker;
using ChannelMedia = Eldelin.Broker.ChannelMedia;
using ChannelMediaData = Eldelin.Broker.ChannelMediaData;

namespace Zalsabex.Broker.Transport.Radio
{
    public class PlaybackManager : Zalsabex.Broker.PlaybackManager
    {
        readonly internal State _state;
        readonly Proxy _proxy;

        internal PlaybackManager(State state)
        {
            _state = state;
            _proxy = new Proxy(null);
            _proxy.RequestTimeout = TimeSpan.FromSeconds(300);
        }

        /// <summary>
        /// Returns a new array on every access.
        /// </summary>
        public override byte[] ChannelSooidTypes
        {
            get { return new byte[] { 51, 34, 37 }; }
        }

        public override void CreateChannel(Sooid profileid, long tinymediaid, ResultCallback<ChannelMedia> cb_result)
        {
            // Runs on the MediaThread shared state; clientcx carries the result back, so cb_result
            // runs there for both success and failure.
            SharedState<MediaThread>.Post(clientcx =>
            {
                var channelsooid = TinySooid.Get(tinymediaid);

                _state.Radio.GetChannel(channelsooid, result =>
                {
                    if (result.IsSuccess)
                    {
                        // This is a brand-new channel object, so persist radio stream ID, since they might eventually want to bookmark it
                        var media = new InternetChannelMedia(_state, _proxy, (Zalsabex.Broker.Radio.Channel)result.Value, channelsooid);
                        clientcx.Post(() => cb_result(new Result<ChannelMedia>(media)));
                    }
                    else
                    {
                        clientcx.Post(() => cb_result(new Result<ChannelMedia>((Result)result)));
                    }
                });
            });
        }

        /// <summary>
        /// Raises the same radio network alert the player raises when it runs out of stream URLs.
        /// </summary>
        public override void NotifyMediaTooSlow(Zone zone, IPlayable media, AudioPlaybackInfo info)
        {
            _state.Alert(new Alert(AlertType.Error, "Radio", "radio_network_error", null, zone.ZoneId));
        }

        public override ChannelMedia DeserializeChannel(ChannelMediaData media)
        {
            return new InternetChannelMedia(_state, _proxy, media);
        }
    }
}
