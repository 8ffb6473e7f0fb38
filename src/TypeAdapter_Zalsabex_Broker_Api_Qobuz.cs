/*
 * Exposes a Qobuz object to the Zendazo runtime through static entry points, each taking a Binding
 * and the target as an untyped object or returning reflection handles. Property getters cast the
 * object to Qobuz, read one value and wrap it with Binding.MakeDynamic. The method_* members do
 * not invoke anything themselves; each resolves and returns a one-element MethodBase array that a
 * caller can invoke later. Most point at same-named static helpers on brooexposure_BROKERQobuz,
 * which take the Qobuz instance as an explicit first argument, while three point at parameterless
 * instance methods on Qobuz itself. subscribe and unsubscribe attach and detach the Binding's
 * Handler1 method on the object's Changed event and are meant to be called as a pair with the same
 * Binding.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;

/// <summary>
/// Holds no state, so every member can be called in any order and from any Binding; the only
/// lasting effect any member has is the event wiring done by subscribe and undone by unsubscribe.
/// </summary>
public static class TypeAdapter_Zalsabex_Broker_Api_Qobuz
{
  /// <summary>
  /// Reads the error flag through brooexposure_BROKERQobuz.property_get_has_error rather than a
  /// member of Qobuz, passing the cast instance along. An obj of another type makes the cast throw
  /// InvalidCastException before any helper runs.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_has_error
    (Zendazo.Runtime.Binding builder,
     object obj)
  {
    return
      builder.MakeDynamic
        (Zalsabex.Client.brooexposure_BROKERQobuz.property_get_has_error
           ((Zalsabex.Broker.Api.Qobuz) obj));
  }

  /// <summary>
  /// Same shape as property_get_has_error: the login flag comes from the static helper on
  /// brooexposure_BROKERQobuz, not directly from the Qobuz instance.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_is_logged_in
    (Zendazo.Runtime.Binding builder,
     object obj)
  {
    return
      builder.MakeDynamic
        (Zalsabex.Client.brooexposure_BROKERQobuz.property_get_is_logged_in
           ((Zalsabex.Broker.Api.Qobuz) obj));
  }

  /// <summary>
  /// Unlike the two getters above, this one reads the Username member of the cast object directly
  /// and hands whatever it holds to MakeDynamic unchanged.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_username
    (Zendazo.Runtime.Binding builder,
     object obj0)
  {
    return
      builder.MakeDynamic
        (((Zalsabex.Broker.Api.Qobuz) obj0).Username);
  }

  /// <summary>
  /// Reads SupportsDesiredStreamFormat straight from the instance; no helper call sits between the
  /// object and the wrapped value.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_supports_desired_stream_format
    (Zendazo.Runtime.Binding builder,
     object obj0)
  {
    return
      builder.MakeDynamic
        (((Zalsabex.Broker.Api.Qobuz) obj0).
           SupportsDesiredStreamFormat);
  }

  /// <summary>
  /// Passes LoginStatus through MakeDynamic as read, so the runtime sees whatever type that member
  /// has.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_login_status
    (Zendazo.Runtime.Binding builder,
     object obj0)
  {
    return
      builder.MakeDynamic(((Zalsabex.Broker.Api.Qobuz) obj0).
                            LoginStatus);
  }

  /// <summary>
  /// Wraps the current DesiredStreamFormat; changing it goes through
  /// method_set_desired_stream_format, not through this getter.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_desired_stream_format
    (Zendazo.Runtime.Binding builder,
     object obj0)
  {
    return
      builder.MakeDynamic(((Zalsabex.Broker.Api.Qobuz) obj0).
                            DesiredStreamFormat);
  }

  /// <summary>
  /// Wraps AvailableDesiredStreamFormat as read from the instance, with no filtering or copying in
  /// this method.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_available_desired_stream_format
    (Zendazo.Runtime.Binding builder,
     object obj0)
  {
    return
      builder.MakeDynamic(((Zalsabex.Broker.Api.Qobuz) obj0).
                            AvailableDesiredStreamFormat);
  }

  /// <summary>
  /// Resolves the static helper of the same name by an exact parameter list: the Qobuz instance,
  /// two int values, and a callback taking a string and a PartialList of TrackLite. The binder and
  /// modifier arguments are null, so the default binder does the matching. If no method with
  /// exactly this name and these four types exists, GetMethod returns null and the array holds one
  /// null element instead of throwing.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_my_favoritetracks()
  {
    // The Public, NonPublic and Static flags together let the lookup find the helper whatever its
    // accessibility, but only among static members, which is why the instance is the first listed
    // parameter type.
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_my_favoritetracks"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new Type[4]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.TrackLite>>)
          },null)
      };
  }

  /// <summary>
  /// Same four-parameter pattern as method_get_my_favoritetracks, differing only in the callback's
  /// element type, AlbumLite. The generic arguments must match exactly, so a helper taking a
  /// PartialList of another type would not be found.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_my_favoritealbums()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_my_favoritealbums"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new Type[4]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// Four-parameter lookup like the other my_* members, with PerformerLite as the element type of
  /// the callback's PartialList.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_my_artists()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_my_artists"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[4]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.PerformerLite>>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Four-parameter lookup whose callback receives a PartialList of Playlist; the two int
  /// parameters sit between the instance and the callback, as in the other my_* lookups.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_my_playlists()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_my_playlists"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new Type[4]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Starts the five-parameter family: after the instance comes an IList of QobuzGenre, then two
  /// int values, then the callback. The list type must be IList exactly; a helper declared with
  /// another collection type for the genres would not match and the array would hold null.
  /// </summary>
  public static System.Reflection.MethodBase[]
    method_get_taste_qobuzissime()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_taste_qobuzissime"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// Identical parameter list to method_get_taste_qobuzissime, AlbumLite callback included, so only
  /// the method name string tells the two lookups apart.
  /// </summary>
  public static System.Reflection.MethodBase[]
    method_get_taste_idealdisco()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_taste_idealdisco"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// Genre-filtered lookup like the taste_* members but with a callback over Playlist rather than
  /// AlbumLite.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_hifiaudiopartners()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_hifiaudiopartners"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Shares its five parameter types with every other playlists_* lookup; each differs only by the
  /// name string passed to GetMethod.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_eventsandmedia()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_eventsandmedia"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Five-parameter Playlist lookup; the name string must stay in step with the helper's name on
  /// brooexposure_BROKERQobuz, since a mismatch surfaces only as a null array element.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_artists()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_artists"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Another genre list plus two int values plus Playlist callback lookup, resolved among static
  /// members only.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_moods()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_moods"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Same Playlist-returning signature as the other playlists_* members, looked up by its own name.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_labelstories()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_labelstories"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Five-parameter Playlist lookup; as with the others, the returned array is rebuilt by a fresh
  /// reflection call on every invocation.
  /// </summary>
  public static System.Reflection.MethodBase[]
    method_get_playlists_listeningwith()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_listeningwith"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Genre-filtered Playlist lookup with the same parameter order as the rest of the family:
  /// instance, genre list, int, int, callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_focus()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_focus"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Five-parameter Playlist lookup resolved by exact name and types among public and non-public
  /// static members.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_newreleases()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_newreleases"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Same five parameter types as the other playlists_* lookups; nothing here differs from them but
  /// the name string.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_playlists_all()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_playlists_all"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.Playlist>>)
          },null)
      };
  }

  /// <summary>
  /// Starts the new_* group, which uses the genre list and two int values like the playlists_*
  /// members but with an AlbumLite callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_new_topalbums()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_new_topalbums"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// AlbumLite-returning, genre-filtered lookup matching method_get_new_topalbums in every
  /// parameter type.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_new_pressawards()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_new_pressawards"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// Same signature as the other new_* lookups; only the name string selects a different helper.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_new_stilltrending()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_new_stilltrending"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// Last of the new_* group, again instance, genre list, int, int and AlbumLite callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_new_grandselection()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_new_grandselection"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[5]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(IList<Zalsabex.Broker.Api.QobuzGenre>),
            typeof(int),
            typeof(int),
            typeof(Action<string, PartialList<Zalsabex.Broker.Api.AlbumLite>>)
          },null)
      };
  }

  /// <summary>
  /// Three-parameter lookup: the instance, a single string, and a callback taking a string and an
  /// IList of QobuzGenre. The element type QobuzGenre matches the type of the genre lists accepted
  /// by the five-parameter lookups above.
  /// </summary>
  public static System.Reflection.MethodBase[] method_get_genres()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_get_genres"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[3]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(string),
            typeof(Action<string, IList<Zalsabex.Broker.Api.QobuzGenre>>)
          },null)
      };
  }

  /// <summary>
  /// Resolves the setter helper taking a QobuzStreamFormat value and a callback with one string
  /// parameter, the counterpart of the desired-stream-format getter.
  /// </summary>
  public static System.Reflection.MethodBase[]
    method_set_desired_stream_format()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_set_desired_stream_format"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[3]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(Zalsabex.Broker.Api.QobuzStreamFormat),
            typeof(Action<string>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Three-parameter lookup with a bool between the instance and a single-string callback.
  /// </summary>
  public static System.Reflection.MethodBase[] method_set_disabled()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_set_disabled"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[3]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(bool),
            typeof(Action<string>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Two-parameter lookup: the helper takes only the instance and a callback with one string
  /// parameter.
  /// </summary>
  public static System.Reflection.MethodBase[] method_retry_login()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_retry_login"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[2]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(Action<string>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Four-parameter lookup with two string parameters before the callback; their order is fixed by
  /// the Type array, so swapping types in the helper's declaration would still match as long as
  /// both stay string.
  /// </summary>
  public static System.Reflection.MethodBase[] method_login()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Client.brooexposure_BROKERQobuz).GetMethod
         ("method_login"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Static),
          null,
          new System.Type[4]
          {
            typeof(
              Zalsabex.Broker.Api.Qobuz
            ),
            typeof(string),
            typeof(string),
            typeof(Action<string>)
          }
         ,null)
      };
  }

  /// <summary>
  /// Unlike the lookups above, this targets the Qobuz type itself with Instance instead of Static,
  /// so the handle is an instance method and a caller must supply a Qobuz object as the invocation
  /// target. The empty Type array selects only a parameterless SyncPlaylists; an overload with
  /// parameters is ignored, and with none present the array holds null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_sync_playlists()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Broker.Api.Qobuz).GetMethod
         ("SyncPlaylists"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Instance),
          null,
          new System.Type[]{},null)
      };
  }

  /// <summary>
  /// Same instance-method lookup as method_sync_playlists, for a parameterless SyncLibrary on
  /// Qobuz.
  /// </summary>
  public static System.Reflection.MethodBase[] method_sync_library()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Broker.Api.Qobuz).GetMethod
         ("SyncLibrary"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Instance),
          null,
          new System.Type[]{},null)
      };
  }

  /// <summary>
  /// Instance lookup of a parameterless ClearLogin on Qobuz; as with the two sync lookups, the
  /// array holds a single null element when no such overload exists.
  /// </summary>
  public static System.Reflection.MethodBase[] method_clear_login()
  {
    return
      new System.Reflection.MethodBase[1]
      {
        typeof(Zalsabex.Broker.Api.Qobuz).GetMethod
         ("ClearLogin"
         ,(System.Reflection.BindingFlags.Public |
           System.Reflection.BindingFlags.NonPublic |
           System.Reflection.BindingFlags.Instance),
          null,
          new System.Type[]{},null)
      };
  }

  /// <summary>
  /// Builds a delegate of type Action&lt;Qobuz&gt; whose target is the builder and whose method is
  /// Binding.Handler1(object), then adds it to the object's Changed event, so each raise of Changed
  /// calls Handler1 on this Binding with the Qobuz instance as its argument. Each call adds another
  /// handler, so subscribing twice with the same builder makes Handler1 run twice per change.
  /// </summary>
  public static void subscribe
    (Zendazo.Runtime.Binding builder,
     object obj)
  {
    ((Zalsabex.Broker.Api.Qobuz)obj).Changed +=
      (Action<Zalsabex.Broker.Api.Qobuz>)System.Delegate.
        CreateDelegate
         (typeof(Action<Zalsabex.Broker.Api.Qobuz>),
          builder,
          typeof(Zendazo.Runtime.Binding)
            .GetMethod
              ("Handler1"
              ,(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance),
               null,
               new System.Type[1]{typeof(object)},null));
  }

  /// <summary>
  /// Removes the handler added by subscribe. A freshly created delegate works for removal because
  /// delegates compare equal when target and method match, so the same builder and Handler1
  /// identify the earlier entry. Calling this without a prior subscribe for that builder leaves the
  /// event unchanged, and one call removes only one of several duplicate subscriptions.
  /// </summary>
  public static void unsubscribe
    (Zendazo.Runtime.Binding builder,
     object obj)
  {
    ((Zalsabex.Broker.Api.Qobuz)obj).Changed -=
      (Action<Zalsabex.Broker.Api.Qobuz>)System.Delegate.
        CreateDelegate
         (typeof(Action<Zalsabex.Broker.Api.Qobuz>),
          builder,
          typeof(Zendazo.Runtime.Binding)
            .GetMethod
              ("Handler1"
              ,(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance),
               null,
               new System.Type[1]{typeof(object)},null));
  }
}
