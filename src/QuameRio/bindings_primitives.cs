/*
 * Adapts QuameRio UI objects for the Zendazo runtime through stateless static adapter classes, one
 * class per exposed type. Each getter casts the untyped receiver to its concrete class, reads one
 * member and wraps it with Binding.MakeDynamic. Each setter first passes the incoming runtime
 * value through Binding.CoerceValue with a fixed CLR target type, then assigns it. Method adapters
 * invoke nothing: they return a one-element MethodBase array found by reflection from a method
 * name and an exact parameter type list. No adapter keeps state between calls, so they can be
 * called in any order.
 */
using System;
using System.Collections.Generic;
using QuameRio;
namespace QuameRio {
using Object = Object;
/// <summary>
/// Adapter for DynamicList. Most of its members are exposed read-only; only ruler_shown,
/// ruler_dragging, scroll_position and reset_percent_position get setters. The scroll and template
/// methods are described by reflection, with no call made.
/// </summary>
public static class TypeAdapter_QuameRio_DynamicList {
  /// <summary>
  /// Every getter in this file has this shape. The receiver arrives as object, so the cast throws
  /// InvalidCastException if the runtime passes any other type. A null receiver passes the cast but
  /// throws NullReferenceException on the member read. Whatever the member holds goes to
  /// MakeDynamic unchanged.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_handle_height(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_handle_height);
}
  public static Zendazo.Runtime.Value property_get_ruler_pointer_downs(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_ruler_pointer_downs);
}
  /// <summary>
  /// ruler_shown is one of the few DynamicList members with a matching setter below, so scripts can
  /// both read and write it.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_ruler_shown(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_ruler_shown);
}
  public static Zendazo.Runtime.Value property_get_ruler_dragging(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_ruler_dragging);
}
  public static Zendazo.Runtime.Value property_get_ruler_flag_redundant(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_ruler_flag_redundant);
}
  public static Zendazo.Runtime.Value property_get_ruler_in_tracks(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_ruler_in_tracks);
}
  public static Zendazo.Runtime.Value property_get_scroll_handle_label_short(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_scroll_handle_label_short);
}
  public static Zendazo.Runtime.Value property_get_scroll_handle_label_date_short(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_scroll_handle_label_date_short);
}
  public static Zendazo.Runtime.Value property_get_scroll_handle_label(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_scroll_handle_label);
}
  public static Zendazo.Runtime.Value property_get_labeldata(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_labeldata);
}
  public static Zendazo.Runtime.Value property_get_raw_position(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_raw_position);
}
  public static Zendazo.Runtime.Value property_get_raw_offset(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_raw_offset);
}
  public static Zendazo.Runtime.Value property_get_scroll_handle_percent_position(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_scroll_handle_percent_position);
}
  public static Zendazo.Runtime.Value property_get_scroll_handle_percent_size(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_scroll_handle_percent_size);
}
  public static Zendazo.Runtime.Value property_get_estimated_content_height(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_estimated_content_height);
}
  /// <summary>
  /// scroll_position can also be written, through property_set_scroll_position, which coerces the
  /// incoming value to float.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_scroll_position(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_scroll_position);
}
  /// <summary>
  /// data is read-only here. No setter in this class assigns it, so scripts can only observe what
  /// the list holds.
  /// </summary>
  public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.DynamicList)obj_).property_data);
}
  /// <summary>
  /// The value is coerced toward bool before assignment: CoerceValue is told the target type. The
  /// (bool) cast that follows throws if the coerced result is null or not a bool, and in that case
  /// the member keeps its previous value.
  /// </summary>
  public static void property_set_ruler_shown(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.DynamicList)obj_).property_ruler_shown = (bool)(binding.CoerceValue(value, typeof(bool)));
}
  public static void property_set_ruler_dragging(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.DynamicList)obj_).property_ruler_dragging = (bool)(binding.CoerceValue(value, typeof(bool)));
}
  /// <summary>
  /// Same pattern with float as the target type. The assignment happens only after coercion and the
  /// cast both succeed.
  /// </summary>
  public static void property_set_scroll_position(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.DynamicList)obj_).property_scroll_position = (float)(binding.CoerceValue(value, typeof(float)));
}
  /// <summary>
  /// This member is write-only from the runtime side. The class offers a setter for
  /// reset_percent_position but no getter, so scripts can assign it but cannot read it back through
  /// this adapter.
  /// </summary>
  public static void property_set_reset_percent_position(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.DynamicList)obj_).property_reset_percent_position = (float)(binding.CoerceValue(value, typeof(float)));
}
  /// <summary>
  /// Method adapters return metadata, not a call result. GetMethod looks for an instance method
  /// with this exact name whose parameter list accepts a single string, public or not; static
  /// methods are excluded by the flags. If nothing matches, GetMethod returns null and the returned
  /// array holds one null element.
  /// </summary>
  public static System.Reflection.MethodBase[] method_jump_to_label() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_jump_to_label",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  /// <summary>
  /// The four types are given in declaration order: Selection, IEnumerable&lt;object&gt;, string,
  /// bool. If the target method's parameter list changes, this array must change with it, or the
  /// lookup yields null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_selection_set_objects() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_selection_set_objects",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(global::QuameRio.Selection), typeof(global::System.Collections.Generic.IEnumerable<object>), typeof(string), typeof(bool) }, null)
    };
  }
  /// <summary>
  /// This and the template lookups that follow each take one string argument. A same-named method
  /// with a different parameter list is not selected by this lookup.
  /// </summary>
  public static System.Reflection.MethodBase[] method_index_of_template() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_index_of_template",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_offset_of_template_bottom_edge() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_offset_of_template_bottom_edge",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_offset_of_template() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_offset_of_template",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_template_is_above_screen() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_template_is_above_screen",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_smooth_scroll_to_template() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_smooth_scroll_to_template",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_template_end() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_to_template_end",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_template() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_to_template",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(string) }, null)
    };
  }
  /// <summary>
  /// Takes an int and then two floats. Both trailing slots are float, so swapping their order in
  /// the declaration would still match here. Only what each argument means would change, and
  /// nothing in this adapter would show it.
  /// </summary>
  public static System.Reflection.MethodBase[] method_jump_to_index_and_offset_when_available() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_jump_to_index_and_offset_when_available",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(int), typeof(float), typeof(float) }, null)
    };
  }
  /// <summary>
  /// Resolves the one-int overload. PageGridWidget has its own method_jump_to_index lookup further
  /// down, with the same int signature but a separate adapter.
  /// </summary>
  public static System.Reflection.MethodBase[] method_jump_to_index() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_jump_to_index",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(int) }, null)
    };
  }
  /// <summary>
  /// An empty type array matches only a parameterless method_content_height. An overload that takes
  /// arguments is ignored by this lookup.
  /// </summary>
  public static System.Reflection.MethodBase[] method_content_height() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_content_height",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  /// <summary>
  /// Parameterless lookup, like the row, page, start and end scroll methods that follow.
  /// </summary>
  public static System.Reflection.MethodBase[] method_offset_of_cell_at_top_of_screen() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_offset_of_cell_at_top_of_screen",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_index_of_cell_at_top_of_screen() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_index_of_cell_at_top_of_screen",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  /// <summary>
  /// Takes one float. ScrollPanel's adapter resolves method_scroll_by with the same float
  /// signature.
  /// </summary>
  public static System.Reflection.MethodBase[] method_scroll_by() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_by",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(float) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_row_up() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_row_up",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_row_down() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_row_down",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_page_up() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_page_up",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_page_down() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_page_down",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_end() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_to_end",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_start() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_to_start",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  /// <summary>
  /// DynamicList's smooth_scroll_to and scroll_to are resolved with an int parameter. ScrollPanel's
  /// methods of the same names are resolved with float, so each adapter must follow its own class's
  /// declaration.
  /// </summary>
  public static System.Reflection.MethodBase[] method_smooth_scroll_to() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_smooth_scroll_to",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(int) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.DynamicList).GetMethod("method_scroll_to",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(int) }, null)
    };
  }
}

/// <summary>
/// Adapter for ScrollPanel. scroll_position is its only writable member; scroll_position_from_end
/// and maximum_scroll_position can only be read.
/// </summary>
public static class TypeAdapter_QuameRio_ScrollPanel {
  public static Zendazo.Runtime.Value property_get_scroll_position_from_end(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollPanel)obj_).property_scroll_position_from_end);
}
  public static Zendazo.Runtime.Value property_get_maximum_scroll_position(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollPanel)obj_).property_maximum_scroll_position);
}
  public static Zendazo.Runtime.Value property_get_scroll_position(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollPanel)obj_).property_scroll_position);
}
  /// <summary>
  /// Coerces to float before assigning. A failed cast leaves the panel's position unchanged.
  /// </summary>
  public static void property_set_scroll_position(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.ScrollPanel)obj_).property_scroll_position = (float)(binding.CoerceValue(value, typeof(float)));
}
  /// <summary>
  /// The name string must match the declared method exactly. Without BindingFlags.IgnoreCase,
  /// GetMethod compares names case-sensitively.
  /// </summary>
  public static System.Reflection.MethodBase[] method_scroll_by() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_by",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(float) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_row_up() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_row_up",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_row_down() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_row_down",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_page_up() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_page_up",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_page_down() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_page_down",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_end() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_to_end",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_start() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_to_start",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  /// <summary>
  /// Resolved with a float argument, unlike DynamicList's int version. Passing typeof(int) here
  /// would not find a method declared with a float parameter.
  /// </summary>
  public static System.Reflection.MethodBase[] method_smooth_scroll_to() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_smooth_scroll_to",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(float) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_scroll_to",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(float) }, null)
    };
  }
  /// <summary>
  /// Takes a single float; nothing else in this class is looked up under this name.
  /// </summary>
  public static System.Reflection.MethodBase[] method_restore_scroll_after_reload() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.ScrollPanel).GetMethod("method_restore_scroll_after_reload",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(float) }, null)
    };
  }
}

/// <summary>
/// Targets the nested type ScrollBarWidget.scrolleventargs, so the cast names the nested class.
/// Only one member is exposed, read-only, with no setters or methods.
/// </summary>
public static class TypeAdapter_QuameRio_ScrollBarWidget_p_scrolleventargs {
  public static Zendazo.Runtime.Value property_get_when(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollBarWidget.scrolleventargs)obj_).property_when);
}
}

/// <summary>
/// Adapter for ScrollBarWidget. scroll_range and scroll_offset can be read and written as floats;
/// middle_pixel_offset is read-only.
/// </summary>
public static class TypeAdapter_QuameRio_ScrollBarWidget {
  public static Zendazo.Runtime.Value property_get_scroll_range(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollBarWidget)obj_).property_scroll_range);
}
  public static Zendazo.Runtime.Value property_get_scroll_offset(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollBarWidget)obj_).property_scroll_offset);
}
  public static Zendazo.Runtime.Value property_get_middle_pixel_offset(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.ScrollBarWidget)obj_).property_middle_pixel_offset);
}
  /// <summary>
  /// Both setters in this class coerce to float, so a script integer such as 3 goes through
  /// CoerceValue to float before the assignment.
  /// </summary>
  public static void property_set_scroll_range(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.ScrollBarWidget)obj_).property_scroll_range = (float)(binding.CoerceValue(value, typeof(float)));
}
  public static void property_set_scroll_offset(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.ScrollBarWidget)obj_).property_scroll_offset = (float)(binding.CoerceValue(value, typeof(float)));
}
}

/// <summary>
/// Exposes data, index and parent read-only, with no setters or methods. PageGridCellItemCtx below
/// exposes the same three names and adds one method.
/// </summary>
public static class TypeAdapter_QuameRio_StackPanelItemCtx {
  public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.StackPanelItemCtx)obj_).property_data);
}
  public static Zendazo.Runtime.Value property_get_index(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.StackPanelItemCtx)obj_).property_index);
}
  public static Zendazo.Runtime.Value property_get_parent(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.StackPanelItemCtx)obj_).property_parent);
}
}

/// <summary>
/// Same three read-only members as StackPanelItemCtx, but cast to PageGridCellItemCtx. Passing an
/// object of one context type to the other's adapter throws on the cast.
/// </summary>
public static class TypeAdapter_QuameRio_PageGridCellItemCtx {
  public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridCellItemCtx)obj_).property_data);
}
  public static Zendazo.Runtime.Value property_get_index(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridCellItemCtx)obj_).property_index);
}
  public static Zendazo.Runtime.Value property_get_parent(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridCellItemCtx)obj_).property_parent);
}
  /// <summary>
  /// Resolves an instance method taking a Selection and then a string, in that order.
  /// </summary>
  public static System.Reflection.MethodBase[] method_selection_clicked() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.PageGridCellItemCtx).GetMethod("method_selection_clicked",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(global::QuameRio.Selection), typeof(string) }, null)
    };
  }
}

/// <summary>
/// Adapter for PageGridWidget. page and scroll_page are its only writable members, and they coerce
/// to different types: page to double, scroll_page to int.
/// </summary>
public static class TypeAdapter_QuameRio_PageGridWidget {
  public static Zendazo.Runtime.Value property_get_page_count(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_page_count);
}
  public static Zendazo.Runtime.Value property_get_real_page(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_real_page);
}
  public static Zendazo.Runtime.Value property_get_page(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_page);
}
  public static Zendazo.Runtime.Value property_get_scroll_page(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_scroll_page);
}
  public static Zendazo.Runtime.Value property_get_over_scroll(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_over_scroll);
}
  public static Zendazo.Runtime.Value property_get_index(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_index);
}
  public static Zendazo.Runtime.Value property_get_data(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.PageGridWidget)obj_).property_data);
}
  /// <summary>
  /// Coerced toward double, so a fractional script value such as 2.5 is asked for as a double, not
  /// an integer.
  /// </summary>
  public static void property_set_page(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.PageGridWidget)obj_).property_page = (double)(binding.CoerceValue(value, typeof(double)));
}
  /// <summary>
  /// Coerced toward int, unlike page above. How a fractional input is handled is left to
  /// CoerceValue's int rules, and the cast throws if the result is not an int.
  /// </summary>
  public static void property_set_scroll_page(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.PageGridWidget)obj_).property_scroll_page = (int)(binding.CoerceValue(value, typeof(int)));
}
  public static System.Reflection.MethodBase[] method_jump_to_index() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.PageGridWidget).GetMethod("method_jump_to_index",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(int) }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_scroll_to_end() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.PageGridWidget).GetMethod("method_scroll_to_end",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  /// <summary>
  /// PageGridWidget's counterpart of scroll_to_start is looked up under the name
  /// method_scroll_to_home. Each name string must match this class's own declaration.
  /// </summary>
  public static System.Reflection.MethodBase[] method_scroll_to_home() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.PageGridWidget).GetMethod("method_scroll_to_home",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  /// <summary>
  /// method_page_down and method_page_up are the page-step methods here, looked up without the
  /// scroll_ prefix the other adapters use.
  /// </summary>
  public static System.Reflection.MethodBase[] method_page_down() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.PageGridWidget).GetMethod("method_page_down",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
  public static System.Reflection.MethodBase[] method_page_up() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.PageGridWidget).GetMethod("method_page_up",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] {  }, null)
    };
  }
}

/// <summary>
/// Adapter for NoteBook. pages and current_page are read-only; current_index is the only writable
/// member.
/// </summary>
public static class TypeAdapter_QuameRio_NoteBook {
  public static Zendazo.Runtime.Value property_get_pages(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.NoteBook)obj_).property_pages);
}
  public static Zendazo.Runtime.Value property_get_current_page(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.NoteBook)obj_).property_current_page);
}
  public static Zendazo.Runtime.Value property_get_current_index(Zendazo.Runtime.Binding binding, object obj_) {
   return binding.MakeDynamic(((global::QuameRio.NoteBook)obj_).property_current_index);
}
  /// <summary>
  /// Coerced to int before assignment. A coerced result that is null or not an int makes the cast
  /// throw, and current_index is left unchanged.
  /// </summary>
  public static void property_set_current_index(Zendazo.Runtime.Binding binding, object obj_, Zendazo.Runtime.Value value) {
   ((global::QuameRio.NoteBook)obj_).property_current_index = (int)(binding.CoerceValue(value, typeof(int)));
}
  /// <summary>
  /// The parameter type is object, so the lookup matches a method declared with an object
  /// parameter. If that declaration were narrowed to a more specific type, an object argument would
  /// no longer fit it and the array would hold null.
  /// </summary>
  public static System.Reflection.MethodBase[] method_select_page_by_data() {
    return new System.Reflection.MethodBase[] {
      typeof(global::QuameRio.NoteBook).GetMethod("method_select_page_by_data",
        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance,
        null, new System.Type[] { typeof(object) }, null)
    };
  }
}

}
