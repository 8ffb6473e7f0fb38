/*
 * Every member takes an implicit value counted from 0 in declaration order. The first block runs
 * from button_0 at 0 to knob_push at 58, and the later block from button_volumemode at 59 to
 * button_playdisp_pbrt at 89, 90 members in all. Members keep their lowercase underscore names,
 * which Enum.ToString returns as written and a default Enum.Parse matches case-sensitively.
 */
namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Controls supported by the Squeezebox device.
    /// These are controls sent by the device and executed on Zalsabex.
    /// </summary>
    public enum SqueezeboxRawControl
    {
        // This list captured using the KILLALLBUTTONS command.  See
        // WDR4GUI101.pdf, "Diagnostic Tools for SqueezeNetwork".
        button_0,
        button_1,
        button_2,
        button_3,
        button_4,
        button_5,
        button_6,
        button_7,
        button_8,
        button_9,
        button_arrow_down,
        button_arrow_left,
        button_arrow_right,
        button_arrow_up,
        button_voldown,
        button_volup,
        button_power,
        button_rew,
        button_pause,
        button_fwd,
        button_add,
        button_play,
        button_search,
        button_shuffle,
        button_repeat,
        button_sleep,
        button_now_playing,
        button_size,
        button_brightness,
        button_favorites,
        button_browse,
        button_power_on,
        button_power_off,
        button_home,
        button_now_playing_2,
        button_search_2,
        button_favorites_2,
        button_menu_browse_album,
        button_menu_browse_artist,
        button_menu_browse_playlists,
        button_menu_browse_music,
        button_menu_search_artist,
        button_menu_search_album,
        button_menu_search_song,
        button_digital_input_aes_ebu,
        button_digital_input_bnc_spdif,
        button_digital_input_rca_spdif,
        button_digital_input_toslink,
        button_analog_input_line_in,
        button_muting,
        button_preset_1,
        button_preset_2,
        button_preset_3,
        button_preset_4,
        button_preset_5,
        button_preset_6,
        /// <summary>
        /// The knob members sit at 56, 57 and 58. Inserting any member above shifts these and every
        /// later value, which changes the meaning of any integer already stored.
        /// </summary>
        knob_left,
        knob_right,
        knob_push,

        // The following are not in above list, taken from firmware dated 2014-02-27.
        button_volumemode,
        /// <summary>
        /// Numbering continues here: button_volumemode is 59, so button_snooze is 60. Add new
        /// members at the end to keep existing values stable.
        /// </summary>
        button_snooze,
        button_power_front,
        button_volup_front,
        button_voldown_front,
        button_visual,
        button_arrow,
        button_brightness_down,
        button_brightness_up,
        button_format,
        button_menu_home,
        button_stop,
        button_menu_playlist,
        button_menu_browse_genre,
        button_menu_plugins,
        button_menu_settings,
        button_menu_pop,
        button_textsize_small,
        button_textsize_large,
        button_textsize_medium,
        button_shuffle_off,
        button_shuffle_on,
        button_repeat_off,
        button_repeat_one,
        button_repeat_all,
        button_playdisp_none,
        button_playdisp_et,
        button_playdisp_rt,
        button_playdisp_pb,
        button_playdisp_pbet,
        /// <summary>
        /// Highest value, 89. The trailing comma lets a new member be appended without editing this
        /// line.
        /// </summary>
        button_playdisp_pbrt,
    }
}
