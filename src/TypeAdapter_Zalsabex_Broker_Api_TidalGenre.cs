/*
 * Lets the binding layer read and write a TidalGenre's Path, Name and Image. Getters cast obj and
 * wrap the value with MakeDynamic, and setters convert the incoming Value with binding.CoerceValue
 * to the property type before assigning.
 */
using Zendazo.Runtime;

public static class TypeAdapter_Zalsabex_Broker_Api_TidalGenre
{
  public static Value property_get_path(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.TidalGenre)obj).Path);
  }
  public static Value property_get_name(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.TidalGenre)obj).Name);
  }
  public static Value property_get_image(Zendazo.Runtime.Binding binding, object obj)
  {
    return binding.MakeDynamic(((Zalsabex.Broker.Api.TidalGenre)obj).Image);
  }
  /// <summary>
  /// The cast relies on CoerceValue returning a string or null for typeof(string). Any other object
  /// makes the cast throw InvalidCastException before the assignment happens.
  /// </summary>
  public static void property_set_path(Zendazo.Runtime.Binding binding, object obj, Value v)
  {
    ((Zalsabex.Broker.Api.TidalGenre)obj).Path = (string)binding.CoerceValue(v, typeof (string));
  }
  public static void property_set_name(Zendazo.Runtime.Binding binding, object obj, Value v)
  {
    ((Zalsabex.Broker.Api.TidalGenre)obj).Name = (string)binding.CoerceValue(v, typeof (string));
  }
  public static void property_set_image(Zendazo.Runtime.Binding binding, object obj, Value v)
  {
    ((Zalsabex.Broker.Api.TidalGenre)obj).Image = (Zalsabex.Broker.Api.Image)binding.CoerceValue(v, typeof (Zalsabex.Broker.Api.Image));
  }
}
