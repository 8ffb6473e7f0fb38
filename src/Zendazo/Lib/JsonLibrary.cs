/*
 * Converts between JSON and broo values in both directions, recursing through nested lists and
 * maps. JSON text is first decoded by Base.JSON into JList and JDictionary trees, which
 * constmethod_obj_to_broo turns into ZendazoList and ZendazoMap wrapped as dynamic values by the
 * context's Binding; the reverse path rebuilds JList and JDictionary trees for encoding.
 */
using Zendazo.Runtime;

namespace Zendazo.Lib
{

  public class JsonLibrary
  {
    private BrooContext _cx;

    public JsonLibrary(BrooContext cx)
    {
      _cx = cx;
    }

    /// <summary>
    /// Converts a JSON string into a broo representation, if possible. Maps to ZendazoList and
    /// ZendazoMap respectively.
    /// </summary>
    public object constmethod_string_to_broo(string s)
    {
      return constmethod_obj_to_broo(Base.JSON.JsonDecode(s));
    }

    public Value constmethod_obj_to_broo(object o)
    {
      // Null, primitives and strings become leaf values; any object that is not a JList or
      // JDictionary reaches the throw below.
      if (o == null || o.GetType().IsPrimitive || ((object)o) is string)
        return _cx.Binding.MakeDynamic(o);

      var list = o as Base.JList;
      if ((object)list != null)
      {
        var retval = new Zendazo.Runtime.ZendazoList();

        foreach (var i in (System.Collections.Generic.List<object>)list)
          retval.method_push(constmethod_obj_to_broo(i));

        return _cx.Binding.MakeDynamic(retval);
      }

      var dict = o as Base.JDictionary;
      if ((object)dict != null)
      {
        var retval = new ZendazoMap();
        foreach (var kv in (System.Collections.Generic.Dictionary<object, object>)dict)
          retval.subscript_set(constmethod_obj_to_broo(kv.Key), constmethod_obj_to_broo(kv.Value));

        return _cx.Binding.MakeDynamic(retval);
      }

      throw new System.ArgumentException("invalid json object");
    }

    public object constmethod_broo_to_obj(object o)
    {
      // Value wrappers are unwrapped first so the type checks below see the underlying object.
      if (o is Value value)
        o = value.GetDynamicValue();

      if (o == null || o.GetType().IsPrimitive || o is string)
        return o;

      var list = o as ZendazoList;
      if ((object)list != null)
      {
        var retval = new Base.JList();
        foreach (object i in list)
          retval.Add(constmethod_broo_to_obj(i));

        return retval;
      }

      var map = o as ZendazoMap;
      if ((object)map != null)
      {
        var retval = new Base.JDictionary();
        foreach (var i in map)
          retval[constmethod_broo_to_obj(i.property_key)] = constmethod_broo_to_obj(i.property_val);

        return retval;
      }

      // o cannot be null here, since null returned earlier, so GetType is always callable.
      throw new System.ArgumentException("invalid broo object o=" + o + " t=" + o.GetType());
    }

    public string constmethod_broo_to_string(object o)
    {
      return Base.JSON.JsonEncode(constmethod_broo_to_obj(o), false, false);
    }
  }

}
