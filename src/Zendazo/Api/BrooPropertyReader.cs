using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zendazo.Api
{
    /// <summary>
    /// Reads transition values out of a hosted control's backing fields. Grammar entries
    /// are mapped through TransitionBackingFields to the control's backing fields, and a
    /// value is read only from a control that carries a transition controller.
    /// </summary>
    internal static class BrooPropertyReader
    {
        /// <summary>Toggle's transition gate field — only these control types carry one.</summary>
        public const string TransitionGateField = "_transition";

        /// <summary>AnimatedStack's layout transition gate field — only these control types carry one.</summary>
        public const string LayoutTransitionGateField = "_layoutTransition";

        // Grammar entries (the `$` segment of value:/prop: chains) mapped to
        // the control's backing fields.
        public static readonly IReadOnlyDictionary<string, string> TransitionBackingFields =
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["enter_from"] = "_transitionfromprop",
                ["enter_to"] = "_transitiontoprop",
                ["transition_duration"] = "_transitiondurationprop",
                ["transition_easing"] = "_transitioneasingprop",
                ["transition_properties"] = "_transitionpropertiesprop",
                ["transition_scale"] = "_transitionscaleprop",
                ["transition_exit_easing"] = "_transitionexiteasingprop",
                ["transition_on"] = "_transitiononprop",
                ["transition_when"] = "_transitionwhenprop",
                ["transition_layout"] = "_transitionlayoutprop",
                ["transition_suspend"] = "_transitionsuspendprop",
            };

        public static bool IsTransitionProperty(string brooName)
        {
            // The key match is ordinal, so "Enter_From" is not a transition property. A null name
            // throws here.
            return TransitionBackingFields.ContainsKey(brooName);
        }

        private static bool HasController(object host, Type type, string field)
        {
            FieldInfo gate = type.GetInstanceField(field);
            // The gate field must exist and hold a non-null value; a declared but unset controller
            // counts as absent.
            return gate?.GetValue(host) != null;
        }

        /// <summary>
        /// Resolves a transition property to the Value of its backing field on a
        /// host that carries a transition controller (type match by field existence).
        /// Returns false when the host has no controller, the backing field is missing
        /// or unset, or its value is null — the caller then keeps its writer prop.
        /// </summary>
        public static bool TryReadTransitionValue(object host, string brooName, out object value)
        {
            value = null;
            if (host == null) return false;
            string field;
            if (!TransitionBackingFields.TryGetValue(brooName, out field)) return false;
            Type type = host.GetType();
            // Either gate is enough, so a host with only a layout controller still resolves every
            // entry in the table.
            if (!HasController(host, type, TransitionGateField)
                && !HasController(host, type, LayoutTransitionGateField)) return false;
            FieldInfo backing = type.GetInstanceField(field);
            if (backing == null) return false;
            object prop = backing.GetValue(host);
            if (prop == null) return false;
            // Value is looked up on the runtime type of the stored prop, by name only.
            PropertyInfo pi = prop.GetType().GetProperty("Value");
            if (pi == null) return false;
            value = pi.GetValue(prop);
            // A null Value reports false, so the caller keeps its own prop instead of writing
            // null.
            return value != null;
        }
    }
}
