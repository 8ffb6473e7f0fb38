using Zendazo;
using Zalsabex.Broker.Api;
using System;
using Base;

namespace Zalsabex.Client
{
    using KKBox = Zalsabex.Broker.Api.KKBox;
    [Zendazo.Extension(typeof(KKBox))]
    [ExposeProperty("login_status", nameof(KKBox.LoginStatus))]
    [ExposeProperty("username", nameof(KKBox.Username))]
    [ExposeProperty("supports_desired_stream_format", nameof(KKBox.SupportsDesiredStreamFormat))]
    [ExposeProperty("available_desired_stream_format", nameof(KKBox.AvailableDesiredStreamFormat))]
    [ExposeProperty("desired_stream_format", nameof(KKBox.DesiredStreamFormat))]
    [ExposeMethod("clear_login", nameof(KKBox.ClearLogin))]
    [ExposeMethod("sync_library", nameof(KKBox.SyncLibrary))]
    [ExposeMethod("sync_playlists", nameof(KKBox.SyncPlaylists))]
    public static class BROKERKKBox
    {
        /// <summary>
        /// Starts web sign-in. cb_done is called once, with either the start failure status or the
        /// final result. cb_url is called only when the start succeeds.
        /// </summary>
        public static void method_start_oauth(KKBox kkbox, string lang, Action<string /* login_url */, string /* create_url */> cb_url, Action<string /* result_code */> cb_done)
        {
            var ev_visible_changed = new Action(
                () =>
                {
                    if (RootBase.Instance.Window.Visible)
                    {
                        kkbox.PollOauth();
                    }
                }
            );

            kkbox.StartOauth(lang, (res) =>
            {
                if (!res.IsSuccess)
                {
                    cb_done(res.Status);
                    return;
                }

                // This handler is attached only after a successful start and removed when Done
                // fires. So OAuth polling on window size changes runs only while sign-in is
                // pending.
                RootBase.Instance.Window.SizeChanged += ev_visible_changed;

                cb_url(res.Value.LoginUrl, res.Value.CreateUrl);

                res.Value.Done += (_, rc) =>
                {
                    RootBase.Instance.Window.SizeChanged -= ev_visible_changed;

                    cb_done(rc);
                };
            });
        }

        public static void method_retry_oauth(KKBox kkbox, Action<string /* result_code */> cb)
        {
            kkbox.RetryOauth((result) =>
            {
                cb(result.Status);
            });
        }

        public static void method_set_desired_stream_format(KKBox kkbox, KKBoxStreamFormat target, Action<string /* result_code */> cb)
        {
            kkbox.SetDesiredStreamFormat(target, (result) =>
            {
                cb(result.Status);
            });
        }

        public static void method_set_disabled(KKBox kkbox, bool disabled, Action<string /* result_code */> cb)
        {
            kkbox.SetDisabled(disabled, (result) =>
            {
                cb(result.Status);
            });
        }

        public static bool property_get_is_logged_in(KKBox kkbox)
        {
            return kkbox.LoginStatus == LoginStatus.LoginSucceeded;
        }

        /// <summary>
        /// True for any status outside the four listed normal states, so any other LoginStatus
        /// value, including one added to the enum, counts as an error.
        /// </summary>
        public static bool property_get_has_error(KKBox kkbox)
        {
            return
                kkbox.LoginStatus != LoginStatus.Disabled &&
                kkbox.LoginStatus != LoginStatus.LoginSucceeded &&
                kkbox.LoginStatus != LoginStatus.AttemptingLogin &&
                kkbox.LoginStatus != LoginStatus.NoAccountConfigured;
        }
    }
}
