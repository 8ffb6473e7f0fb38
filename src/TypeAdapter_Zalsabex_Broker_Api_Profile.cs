/*
 * Exposes one Profile to the binding, splitting its surface between derived values computed by
 * static helpers and stored values read directly from Profile members. Each method entry returns a
 * one-element MethodBase array for a brooexposure_BROKERProfile static helper. Each such helper
 * has the Profile as its first parameter and a callback delegate as its last. The helpers cover
 * Facebook, ListenBrainz, the scrobbler, scrobble-radio flags, and profile edit and delete.
 * subscribe and unsubscribe attach and detach the binding's Handler1 on Changed and pair up only
 * when given the same Binding.
 */
using Zendazo.Runtime;
using System;

/// <summary>
/// Adapter for Zalsabex.Broker.Api.Profile; image and birth properties are computed by
/// brooexposure_BROKERProfile helpers, while tokens, usernames, login statuses and flags are read
/// straight off Profile.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Profile
{
  /// <summary>
  /// The cast to Profile happens before the helper call, so a wrong obj type throws
  /// InvalidCastException before any helper code runs. The same holds for every helper-backed
  /// getter below.
  /// </summary>
  public static Value property_get_listen_brainz_image(Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERProfile.property_get_listen_brainz_image(((Zalsabex.Broker.Api.Profile)obj)));
  }
  /// <summary>
  /// The ListenBrainz and Last.fm image getters and the general image getter are three separate
  /// helper calls. Each read computes its own value and shares nothing with the others in this
  /// adapter.
  /// </summary>
  public static Value property_get_last_fm_image(Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERProfile.property_get_last_fm_image(((Zalsabex.Broker.Api.Profile)obj)));
  }
  public static Value property_get_image(Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERProfile.property_get_image(((Zalsabex.Broker.Api.Profile)obj)));
  }
  /// <summary>
  /// Birth date and birth year are exposed as two separate helper calls, so each read goes through
  /// the helper on its own instead of one value being derived from the other here.
  /// </summary>
  public static Value property_get_birth_date(Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERProfile.property_get_birth_date(((Zalsabex.Broker.Api.Profile)obj)));
  }
  public static Value property_get_birth_year(Binding binding, object obj)
  {
    return binding.MakeDynamic(Zalsabex.Client.brooexposure_BROKERProfile.property_get_birth_year(((Zalsabex.Broker.Api.Profile)obj)));
  }
  /// <summary>
  /// share_to_facebook takes an ImageShare from Zalsabex.Broker.Api and a two-string callback. The
  /// lookup needs Action&lt;string, string&gt; exactly; Action&lt;string&gt; would not match.
  /// </summary>
  public static System.Reflection.MethodBase[] method_share_to_facebook()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_share_to_facebook", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Zalsabex.Broker.Api.ImageShare), typeof(Action<string, string>)}, null);
    return result;
  }
  /// <summary>
  /// Tokens and the two scrobble-radio flags are read straight off Profile. Changing those flags
  /// goes through the method_set_ helpers further down, because this adapter defines no property
  /// setter for Profile.
  /// </summary>
  public static Value property_get_scrobbler_token(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ScrobblerToken);
  }
  public static Value property_get_scrobble_radio_tracks_listenbrainz(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ScrobbleRadioTracksListenBrainz);
  }
  public static Value property_get_scrobble_radio_tracks_lastfm(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ScrobbleRadioTracksLastFm);
  }
  /// <summary>
  /// facebook_authenticate is the only helper here with two callbacks: an Action&lt;string,
  /// string&gt; followed by an Action&lt;string&gt;. With the Profile, that makes three parameters,
  /// and the callback order is part of the match.
  /// </summary>
  public static System.Reflection.MethodBase[] method_facebook_authenticate()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_facebook_authenticate", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string, string>), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_get_facebook_info()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    // The info getters for Facebook, ListenBrainz and the scrobbler each deliver a typed info
    // object from Zalsabex.Client as the callback's second argument.
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_get_facebook_info", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string, Zalsabex.Client.FacebookInfo>)}, null);
    return result;
  }
  /// <summary>
  /// Both retry helpers share the shape Profile plus Action&lt;string&gt; and differ only by name.
  /// </summary>
  public static System.Reflection.MethodBase[] method_retry_listen_brainz_connection()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_retry_listen_brainz_connection", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_retry_last_fm_connection()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_retry_last_fm_connection", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string>)}, null);
    return result;
  }
  /// <summary>
  /// Each set_ helper takes the new flag as a bool between the Profile and the callback, three
  /// parameters in all. Passing a bool? in its place would fail the lookup.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_scrobble_radio_tracks_listenbrainz()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_set_scrobble_radio_tracks_listenbrainz", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(bool), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_set_scrobble_radio_tracks_lastfm()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_set_scrobble_radio_tracks_lastfm", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(bool), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_get_listenbrainz_info()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_get_listenbrainz_info", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string, Zalsabex.Client.ListenBrainzInfo>)}, null);
    return result;
  }
  /// <summary>
  /// disconnect takes only the callback after the Profile, while connect adds one string before it.
  /// The two are told apart by their parameter lists as well as their names.
  /// </summary>
  public static System.Reflection.MethodBase[] method_listenbrainz_disconnect()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_listenbrainz_disconnect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_listenbrainz_connect()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_listenbrainz_connect", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(string), typeof(Action<string>)}, null);
    return result;
  }
  /// <summary>
  /// The callback's second type argument must be exactly ScrobblerInfo. A looser type such as
  /// object fails the lookup and leaves a null entry.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_scrobbler_info()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_get_scrobbler_info", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string, Zalsabex.Client.ScrobblerInfo>)}, null);
    return result;
  }
  /// <summary>
  /// The username, login status and image URL getters for both services read Profile members
  /// directly. This differs from the image getters at the top, which go through helpers.
  /// </summary>
  public static Value property_get_listen_brainz_username(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ListenBrainzUsername);
  }
  public static Value property_get_listen_brainz_login_status(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ListenBrainzLoginStatus);
  }
  public static Value property_get_listen_brainz_image_url(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ListenBrainzImageUrl);
  }
  public static Value property_get_last_fm_username(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).LastFmUsername);
  }
  public static Value property_get_last_fm_login_status(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).LastFmLoginStatus);
  }
  public static Value property_get_last_fm_image_url(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).LastFmImageUrl);
  }
  /// <summary>
  /// Facebook and scrobbler logout share the Profile plus Action&lt;string&gt; shape.
  /// scrobbler_login below adds two strings before the callback, four parameters in all.
  /// </summary>
  public static System.Reflection.MethodBase[] method_facebook_logout()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_facebook_logout", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_scrobbler_logout()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_scrobbler_logout", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_scrobbler_login()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_scrobbler_login", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(string), typeof(string), typeof(Action<string>)}, null);
    return result;
  }
  public static System.Reflection.MethodBase[] method_edit()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    // Profile edit carries an ImageSpec from QuameRio after the bool, unlike Account edit,
    // which has three strings and no image.
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_edit", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(string), typeof(string), typeof(bool), typeof(QuameRio.ImageSpec), typeof(Action<string>)}, null);
    return result;
  }
  /// <summary>
  /// ProfileId and Name are plain member reads. A null obj passes the cast and then throws
  /// NullReferenceException here.
  /// </summary>
  public static Value property_get_profile_id(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ProfileId);
  }
  public static Value property_get_name(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).Name);
  }
  /// <summary>
  /// delete takes only the Profile and a callback, the same shape as the logout and retry helpers.
  /// </summary>
  public static System.Reflection.MethodBase[] method_delete()
  {
    System.Reflection.MethodBase[] result = new System.Reflection.MethodBase[1];
    result[0] = typeof(Zalsabex.Client.brooexposure_BROKERProfile).GetMethod("method_delete", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static, null, new Type[] { typeof(Zalsabex.Broker.Api.Profile), typeof(Action<string>)}, null);
    return result;
  }
  public static Value property_get_listenbrainz_token(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).ListenBrainzToken);
  }
  public static Value property_get_drops_creation_offered(Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.Profile)obj).DropsCreationOffered);
  }
  /// <summary>
  /// Unlike the Account adapter, no helper registration precedes the Changed handler, so only
  /// Handler1 is attached.
  /// </summary>
  public static void subscribe(Binding binding, object obj)
  {
    Binding cx = binding;
    Zalsabex.Broker.Api.Profile p = (Zalsabex.Broker.Api.Profile)obj;
    // Handler1 takes object, and CreateDelegate binds it to cx as an Action<Profile>, which is
    // allowed because Profile is a reference type. A missing or renamed Handler1 makes GetMethod
    // return null, and CreateDelegate then throws ArgumentNullException.
    p.Changed += (Action<Zalsabex.Broker.Api.Profile>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Profile>), cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
  }
  public static void unsubscribe(Binding binding, object obj)
  {
    Binding cx = binding;
    Zalsabex.Broker.Api.Profile p = (Zalsabex.Broker.Api.Profile)obj;
    // The freshly built delegate equals the one added in subscribe only when cx is the same
    // Binding, because delegate equality compares target and method. Otherwise the removal
    // silently leaves the old handler in place.
    p.Changed -= (Action<Zalsabex.Broker.Api.Profile>)Delegate.CreateDelegate(typeof(Action<Zalsabex.Broker.Api.Profile>), cx, typeof(Binding).GetMethod("Handler1", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(object)}, null));
  }
}
