/// <summary>
/// Exposes members of client edit models to the Zendazo runtime, with one static adapter class per
/// model type and a separate class for each closed generic instantiation. Getters cast the incoming
/// object to the model type, read one property and pass it to the binding's MakeDynamic to produce
/// a runtime Value. Setters go the other way: the incoming Value goes through the binding's
/// CoerceValue with the target CLR type, and the result is cast and assigned. Members named method_
/// take no arguments and return reflection handles to model methods, found by name and parameter
/// types. No adapter holds state; the binding passed in is the only shared context.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_MultiImportDateTimeEditUnit
{
    /// <summary>
    /// Every getter in this file has this shape. obj must be a MultiImportDateTimeEditUnit, or the
    /// cast throws InvalidCastException. A null obj passes the cast, but the member access then
    /// throws NullReferenceException.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_changed);
    }

    public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_is_valid);
    }

    public static Zendazo.Runtime.Value property_get_use_file_modification_datetime(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_use_file_modification_datetime);
    }

    public static Zendazo.Runtime.Value property_get_use_file_creation_datetime(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_use_file_creation_datetime);
    }

    /// <summary>
    /// The two has_ properties are read-only through this adapter. Only the two use_ properties
    /// have setters here, so the runtime can choose which file timestamp to use but cannot write
    /// whether one exists.
    /// </summary>
    public static Zendazo.Runtime.Value property_get_has_file_modification_datetime(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_has_file_modification_datetime);
    }

    public static Zendazo.Runtime.Value property_get_has_file_creation_datetime(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_has_file_creation_datetime);
    }

    /// <summary>
    /// CoerceValue is asked for typeof(bool) and its object result is unboxed. If it returns null,
    /// this throws NullReferenceException. If it returns a boxed value of another type, the
    /// unboxing throws InvalidCastException. Any conversion therefore has to happen inside
    /// CoerceValue.
    /// </summary>
    public static void property_set_use_file_modification_datetime(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_use_file_modification_datetime = ((bool)self.CoerceValue(val, typeof(bool)));
    }

    public static void property_set_use_file_creation_datetime(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.MultiImportDateTimeEditUnit)obj).property_use_file_creation_datetime = ((bool)self.CoerceValue(val, typeof(bool)));
    }
}

/// <summary>
/// MultiDateTimeEditUnit publishes only is_valid, with no setter and no method entries. The runtime
/// can read this model's validity and nothing else through this adapter.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_MultiDateTimeEditUnit
{
    public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiDateTimeEditUnit)obj).property_is_valid);
    }
}

/// <summary>
/// Bound to the closed type MultiEditRefUnit&lt;NullDateTime&gt;. A unit with a different type
/// argument fails the cast, which is why each instantiation below gets its own adapter class.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_MultiEditRefUnit_bt_1l_Zalsabex_NullDateTime_l
{
    public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDateTime>)obj).property_is_valid);
    }

    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDateTime>)obj).property_changed);
    }

    public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDateTime>)obj).property_value);
    }

    /// <summary>
    /// The type handed to CoerceValue must match the cast that follows. If one is changed without
    /// the other, every write fails at the cast.
    /// </summary>
    public static void property_set_value(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDateTime>)obj).property_value = ((Zalsabex.NullDateTime)self.CoerceValue(val, typeof(Zalsabex.NullDateTime)));
    }

    /// <summary>
    /// Returns a one-element array holding the handle for method_revert. The flags include
    /// NonPublic and Instance, so the method is found whatever its accessibility, but a static
    /// method of that name is not. The empty Type[] selects only an overload with no parameters.
    /// </summary>
    public static System.Reflection.MethodBase[] method_revert()
    {
        // Type.GetMethod returns null when nothing matches, and in that case the array holds a
        // single null entry rather than throwing here.
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.MultiEditRefUnit<Zalsabex.NullDateTime>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }
}

/// <summary>
/// Has the same member set as the NullDateTime unit above, for MultiEditValUnit&lt;bool&gt;.
/// is_valid, changed and value can be read, only value can be written, and revert is the one
/// method.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_MultiEditValUnit_bt_1l_System_Boolean_l
{
    public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<bool>)obj).property_is_valid);
    }

    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<bool>)obj).property_changed);
    }

    public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<bool>)obj).property_value);
    }

    public static void property_set_value(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.MultiEditValUnit<bool>)obj).property_value = ((bool)self.CoerceValue(val, typeof(bool)));
    }

    public static System.Reflection.MethodBase[] method_revert()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.MultiEditValUnit<bool>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }
}

/// <summary>
/// The int instantiation; apart from the type argument, its members mirror the bool adapter one for
/// one.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_MultiEditValUnit_bt_1l_System_Int32_l
{
    public static Zendazo.Runtime.Value property_get_is_valid(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<int>)obj).property_is_valid);
    }

    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<int>)obj).property_changed);
    }

    public static Zendazo.Runtime.Value property_get_value(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditValUnit<int>)obj).property_value);
    }

    /// <summary>
    /// Unboxing needs the exact type. A boxed long such as 5L from CoerceValue would throw
    /// InvalidCastException here even though 5 fits in an int, so CoerceValue must already return
    /// an int.
    /// </summary>
    public static void property_set_value(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.MultiEditValUnit<int>)obj).property_value = ((int)self.CoerceValue(val, typeof(int)));
    }

    /// <summary>
    /// The lookup runs on the closed type MultiEditValUnit&lt;int&gt;, so the handle belongs to
    /// that instantiation. Invoking it on a MultiEditValUnit&lt;bool&gt; instance makes
    /// MethodBase.Invoke throw TargetException.
    /// </summary>
    public static System.Reflection.MethodBase[] method_revert()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.MultiEditValUnit<int>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }
}

/// <summary>
/// MultiEditScalar publishes a single read-only property, mixed.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_MultiEditScalar
{
    public static Zendazo.Runtime.Value property_get_mixed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.MultiEditScalar)obj).property_mixed);
    }
}

/// <summary>
/// GenreEdit publishes two read-only properties and four methods. All four lookups use the same
/// binding flags; they differ only in the parameter type list that picks the overload.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_GenreEdit
{
    public static Zendazo.Runtime.Value property_get_description(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.GenreEdit)obj).property_description);
    }

    public static Zendazo.Runtime.Value property_get_parent_genre(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.GenreEdit)obj).property_parent_genre);
    }

    public static System.Reflection.MethodBase[] method_discard()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.GenreEdit).GetMethod("method_discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }

    /// <summary>
    /// Looked up with a single GenreLite parameter. With a null binder, GetMethod's default binder
    /// also accepts a method whose declared parameter type GenreLite can be assigned to.
    /// </summary>
    public static System.Reflection.MethodBase[] method_is_valid_parent_genre()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.GenreEdit).GetMethod("method_is_valid_parent_genre", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(Zalsabex.Broker.Api.GenreLite)}, null)
        };
    }

    /// <summary>
    /// The parameter list is one Action&lt;string&gt;, so the runtime has to supply a callback
    /// taking a string when it invokes save.
    /// </summary>
    public static System.Reflection.MethodBase[] method_save()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.GenreEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<string>)}, null)
        };
    }

    /// <summary>
    /// load is matched by a string followed by an Action&lt;string&gt;. Parameter order counts in
    /// the lookup, so a method declared with these two types reversed would not be found.
    /// </summary>
    public static System.Reflection.MethodBase[] method_load()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.GenreEdit).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(string), typeof(System.Action<string>)}, null)
        };
    }
}

/// <summary>
/// For each of the sources final, edit, meta, base and file, EditRefUnit&lt;GenreLite&gt; exposes a
/// has_ flag and a value_ getter, plus changed and preference. Only preference and value_edit can
/// be written.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditRefUnit_bt_1l_Zalsabex_Broker_Api_GenreLite_l
{
    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_changed);
    }

    public static Zendazo.Runtime.Value property_get_preference(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_preference);
    }

    public static Zendazo.Runtime.Value property_get_has_final(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_has_final);
    }

    public static Zendazo.Runtime.Value property_get_has_edit(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_has_edit);
    }

    public static Zendazo.Runtime.Value property_get_has_meta(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_has_meta);
    }

    public static Zendazo.Runtime.Value property_get_has_base(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_has_base);
    }

    public static Zendazo.Runtime.Value property_get_has_file(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_has_file);
    }

    public static Zendazo.Runtime.Value property_get_value_final(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_value_final);
    }

    public static Zendazo.Runtime.Value property_get_value_edit(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_value_edit);
    }

    public static Zendazo.Runtime.Value property_get_value_meta(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_value_meta);
    }

    public static Zendazo.Runtime.Value property_get_value_file(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_value_file);
    }

    public static Zendazo.Runtime.Value property_get_value_base(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_value_base);
    }

    /// <summary>
    /// Input is converted to EditUnitChoice by CoerceValue before the cast. The matching getter
    /// above returns the stored choice unchanged, wrapped by MakeDynamic.
    /// </summary>
    public static void property_set_preference(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_preference = ((Zalsabex.Client.Models.EditUnitChoice)self.CoerceValue(val, typeof(Zalsabex.Client.Models.EditUnitChoice)));
    }

    /// <summary>
    /// value_edit is the only value_ slot the runtime can write; the other four sources are
    /// read-only here.
    /// </summary>
    public static void property_set_value_edit(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>)obj).property_value_edit = ((Zalsabex.Broker.Api.GenreLite)self.CoerceValue(val, typeof(Zalsabex.Broker.Api.GenreLite)));
    }

    public static System.Reflection.MethodBase[] method_revert()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.EditRefUnit<Zalsabex.Broker.Api.GenreLite>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }
}

/// <summary>
/// PerformerEdit publishes thirteen properties and three methods. None of the properties has a
/// setter in this adapter, so the runtime can only read them directly.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_PerformerEdit
{
    public static Zendazo.Runtime.Value property_get_is_classical_composer(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_is_classical_composer);
    }

    public static Zendazo.Runtime.Value property_get_main_image(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_main_image);
    }

    public static Zendazo.Runtime.Value property_get_genres(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_genres);
    }

    public static Zendazo.Runtime.Value property_get_death_date(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_death_date);
    }

    public static Zendazo.Runtime.Value property_get_birth_date(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_birth_date);
    }

    public static Zendazo.Runtime.Value property_get_country(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_country);
    }

    public static Zendazo.Runtime.Value property_get_death_place(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_death_place);
    }

    public static Zendazo.Runtime.Value property_get_birth_place(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_birth_place);
    }

    public static Zendazo.Runtime.Value property_get_last_first_name(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_last_first_name);
    }

    public static Zendazo.Runtime.Value property_get_type(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_type);
    }

    public static Zendazo.Runtime.Value property_get_name(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_name);
    }

    public static Zendazo.Runtime.Value property_get_images(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_images);
    }

    public static Zendazo.Runtime.Value property_get_performer(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.PerformerEdit)obj).property_performer);
    }

    public static System.Reflection.MethodBase[] method_discard()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.PerformerEdit).GetMethod("method_discard", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }

    public static System.Reflection.MethodBase[] method_save()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.PerformerEdit).GetMethod("method_save", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(System.Action<string>)}, null)
        };
    }

    /// <summary>
    /// Unlike GenreEdit's load, whose first parameter is a string, this load is matched by a
    /// PerformerBase followed by an Action&lt;string&gt;.
    /// </summary>
    public static System.Reflection.MethodBase[] method_load()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.PerformerEdit).GetMethod("method_load", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{typeof(Zalsabex.Broker.Api.PerformerBase), typeof(System.Action<string>)}, null)
        };
    }
}

/// <summary>
/// Has the same member set as the GenreLite unit above, declared in a different order, for
/// EditValUnit&lt;PerformerType&gt;. preference and value_edit are again the only writable
/// properties.
/// </summary>
public static class TypeAdapter_Zalsabex_Client_Models_EditValUnit_bt_1l_Zalsabex_Broker_Api_PerformerType_l
{
    public static Zendazo.Runtime.Value property_get_changed(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_changed);
    }

    public static Zendazo.Runtime.Value property_get_preference(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_preference);
    }

    public static Zendazo.Runtime.Value property_get_has_final(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_has_final);
    }

    public static Zendazo.Runtime.Value property_get_has_edit(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_has_edit);
    }

    public static Zendazo.Runtime.Value property_get_has_meta(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_has_meta);
    }

    public static Zendazo.Runtime.Value property_get_has_file(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_has_file);
    }

    public static Zendazo.Runtime.Value property_get_has_base(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_has_base);
    }

    public static Zendazo.Runtime.Value property_get_value_final(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_value_final);
    }

    public static Zendazo.Runtime.Value property_get_value_edit(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_value_edit);
    }

    public static Zendazo.Runtime.Value property_get_value_meta(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_value_meta);
    }

    public static Zendazo.Runtime.Value property_get_value_file(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_value_file);
    }

    public static Zendazo.Runtime.Value property_get_value_base(Zendazo.Runtime.Binding self, object obj)
    {
        return self.MakeDynamic(((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_value_base);
    }

    public static void property_set_preference(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_preference = ((Zalsabex.Client.Models.EditUnitChoice)self.CoerceValue(val, typeof(Zalsabex.Client.Models.EditUnitChoice)));
    }

    /// <summary>
    /// The target type is PerformerType? rather than PerformerType. A null from CoerceValue casts
    /// to an empty nullable instead of throwing, and a boxed PerformerType unboxes into the
    /// nullable.
    /// </summary>
    public static void property_set_value_edit(Zendazo.Runtime.Binding self, object obj, Zendazo.Runtime.Value val)
    {
        ((Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>)obj).property_value_edit = ((Zalsabex.Broker.Api.PerformerType?)self.CoerceValue(val, typeof(Zalsabex.Broker.Api.PerformerType?)));
    }

    public static System.Reflection.MethodBase[] method_revert()
    {
        return new System.Reflection.MethodBase[]
        {
            typeof(Zalsabex.Client.Models.EditValUnit<Zalsabex.Broker.Api.PerformerType>).GetMethod("method_revert", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new System.Type[]{}, null)
        };
    }
}
