using System;

using Zendazo.Runtime;


public static class TypeAdapter_Zalsabex_Client_Models_TrackFocus
{
    public static Value property_get_jump_type(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_jump_type);
    }
    public static Value property_get_path_filter(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_path_filter);
    }
    public static Value property_get_track_composer_filter(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_track_composer_filter);
    }
    public static Value property_get_track_main_performer_filter(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_track_main_performer_filter);
    }
    public static Value property_get_album_performed_by_filter(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_album_performed_by_filter);
    }
    public static Value property_get_album_title_filter(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_album_title_filter);
    }
    public static Value property_get_track_title_filter(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_track_title_filter);
    }
    public static Value property_get_date_order_mode(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_date_order_mode);
    }
    public static Value property_get_order_composers_by_last_name(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_order_composers_by_last_name);
    }
    public static Value property_get_order_by_last_name(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_order_by_last_name);
    }
    public static Value property_get_direction(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_direction);
    }
    public static Value property_get_order(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_order);
    }
    public static Value property_get_production_mode(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_production_mode);
    }
    public static Value property_get_composer_mode(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_composer_mode);
    }
    public static Value property_get_performer_mode(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_performer_mode);
    }
    public static Value property_get_genre_mode(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_genre_mode);
    }
    public static Value property_get_label_mode(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_label_mode);
    }
    public static Value property_get_composer_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_composer_count);
    }
    public static Value property_get_production_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_production_count);
    }
    public static Value property_get_performer_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_performer_count);
    }
    public static Value property_get_main_performer_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_main_performer_count);
    }
    public static Value property_get_genre_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_genre_count);
    }
    public static Value property_get_location_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_location_count);
    }
    public static Value property_get_label_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_label_count);
    }
    public static Value property_get_tag_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_tag_count);
    }
    public static Value property_get_require_in_directory(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_require_in_directory);
    }
    public static Value property_get_file_formats(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_file_formats);
    }
    public static Value property_get_channel_layout(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_channel_layout);
    }
    public static Value property_get_bits_per_sample(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_bits_per_sample);
    }
    public static Value property_get_sample_rates(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_sample_rates);
    }
    public static Value property_get_bit_rate(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_bit_rate);
    }
    public static Value property_get_play_count(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_play_count);
    }
    public static Value property_get_most_played(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_most_played);
    }
    public static Value property_get_has_lossy_tracks(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_has_lossy_tracks);
    }
    public static Value property_get_has_lossless_tracks(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_has_lossless_tracks);
    }
    public static Value property_get_has_local_tracks(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_has_local_tracks);
    }
    public static Value property_get_has_lyrics(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_has_lyrics);
    }
    public static Value property_get_bans(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_bans);
    }
    public static Value property_get_corrupt(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_corrupt);
    }
    public static Value property_get_is_identified(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_is_identified);
    }
    public static Value property_get_picks(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_picks);
    }
    public static Value property_get_mqa(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_mqa);
    }
    public static Value property_get_live(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_live);
    }
    public static Value property_get_is_available(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_is_available);
    }
    public static Value property_get_is_exportable(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_is_exportable);
    }
    public static Value property_get_min_rating(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_min_rating);
    }
    public static Value property_get_played_in_the_last_days(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_played_in_the_last_days);
    }
    public static Value property_get_added_in_the_last_days(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_added_in_the_last_days);
    }
    public static Value property_get_import_date(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_import_date);
    }
    public static Value property_get_year(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_year);
    }
    public static Value property_get_favorites(Binding binding, object o)
    {
        return binding.MakeDynamic(((Zalsabex.Client.Models.TrackFocus)o).property_favorites);
    }
    public static void property_set_path_filter(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_path_filter = (string)binding.CoerceValue(v, typeof(string));
    }
    public static void property_set_track_composer_filter(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_track_composer_filter = (string)binding.CoerceValue(v, typeof(string));
    }
    public static void property_set_track_main_performer_filter(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_track_main_performer_filter = (string)binding.CoerceValue(v, typeof(string));
    }
    public static void property_set_album_performed_by_filter(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_album_performed_by_filter = (string)binding.CoerceValue(v, typeof(string));
    }
    public static void property_set_album_title_filter(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_album_title_filter = (string)binding.CoerceValue(v, typeof(string));
    }
    public static void property_set_track_title_filter(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_track_title_filter = (string)binding.CoerceValue(v, typeof(string));
    }
    public static void property_set_date_order_mode(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_date_order_mode = (Zalsabex.Broker.Api.AlbumDatePreference)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.AlbumDatePreference));
    }
    public static void property_set_order_composers_by_last_name(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_order_composers_by_last_name = (bool)binding.CoerceValue(v, typeof(bool));
    }
    public static void property_set_order_by_last_name(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_order_by_last_name = (bool)binding.CoerceValue(v, typeof(bool));
    }
    public static void property_set_direction(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_direction = (Zalsabex.Broker.Api.OrderingDirection)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.OrderingDirection));
    }
    public static void property_set_order(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_order = (Zalsabex.Broker.Api.TrackOrdering)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.TrackOrdering));
    }
    public static void property_set_production_mode(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_production_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_composer_mode(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_composer_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_performer_mode(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_performer_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_genre_mode(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_genre_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_label_mode(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_label_mode = (Zalsabex.Broker.Api.CriteriaMode)binding.CoerceValue(v, typeof(Zalsabex.Broker.Api.CriteriaMode));
    }
    public static void property_set_favorites(Binding binding, object o, Value v)
    {
        ((Zalsabex.Client.Models.TrackFocus)o).property_favorites = (bool)binding.CoerceValue(v, typeof(bool));
    }
    public static System.Reflection.MethodBase[] method_update_random_seed()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_update_random_seed", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_composer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_composer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_composer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_composer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_production()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_production", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_production()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_production", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_performer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_performer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_performer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_performer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_genreobject()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_genreobject", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_genreobject()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_genreobject", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_genre()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_genre", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_genre()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_genre", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_location()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_location", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.Location) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_location()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_location", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.Location) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_label()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_label", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_label()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_label", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_get_tag()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_tag", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] constmethod_get_tag()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("constmethod_get_tag", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_composer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_composer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_production()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_production", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_performer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_performer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_main_performer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_main_performer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_tag()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_tag", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_location()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_location", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.Location) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_label()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_label", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_remove_genre()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_remove_genre", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_composer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_composer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_production()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_production", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_performer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_performer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_main_performer()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_main_performer", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.PerformerLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_tag()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_tag", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.TagLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_location()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_location", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.Location) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_label()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_label", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_genreobject()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_genreobject", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Zalsabex.Broker.Api.GenreLite) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_add_genre()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_add_genre", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(string) }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_composers()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_composers", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_production()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_production", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_performers()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_performers", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_main_performers()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_main_performers", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_genres()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_genres", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_locations()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_locations", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_labels()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_labels", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clear_tags()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clear_tags", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_to_query_criteria()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_to_query_criteria", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_clone()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_clone", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { }, 
            null);
        return r;
    }

    public static System.Reflection.MethodBase[] method_save_for_bookmark()
    {
        var r = new System.Reflection.MethodBase[1];
        r[0] = typeof(Zalsabex.Client.Models.TrackFocus).GetMethod("method_save_for_bookmark", 
            System.Reflection.BindingFlags.Public
                            | System.Reflection.BindingFlags.NonPublic
                            | System.Reflection.BindingFlags.Instance, 
            null, 
            new Type[] { typeof(Action<Zendazo.Runtime.ZendazoMap>) }, 
            null);
        return r;
    }
}
