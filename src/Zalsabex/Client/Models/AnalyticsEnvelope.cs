using System;
using System.Collections.Generic;
using Eldelin;

namespace Zalsabex.Client.Models;

/// <summary>
/// The common properties every analytics event carries.
/// </summary>
internal static class AnalyticsEnvelope
{
    /// <summary>
    /// Copies a properties dictionary into a destination dictionary, mapping supported value types.
    /// Values that are neither strings nor integers, null included, are reported and skipped.
    /// </summary>
    /// <typeparam name="TProperty">Destination property value type.</typeparam>
    /// <param name="properties">Source properties dictionary.</param>
    /// <param name="destination">Destination dictionary.</param>
    /// <param name="copyString">Function to wrap a non-null string value.</param>
    /// <param name="copyInteger">Function to wrap an integer value.</param>
    /// <param name="unsupported">Callback invoked for unsupported values with (key, typeName).</param>
    internal static void CopySupportedProperties<TProperty>(
        IDictionary<string, object> properties,
        IDictionary<string, TProperty> destination,
        Func<string, TProperty> copyString,
        Func<int, TProperty> copyInteger,
        Action<string, string> unsupported)
    {
        // Entries are copied in the source's enumeration order; a key already in the destination
        // is overwritten, not merged.
        foreach (var kvp in properties)
        {
            // Only exact string and int values map; boxed long, bool or double fall through and
            // are reported as unsupported.
            if (kvp.Value is string)
            {
                destination[kvp.Key] = copyString((string)kvp.Value);
            }
            else if (kvp.Value is int)
            {
                destination[kvp.Key] = copyInteger((int)kvp.Value);
            }
            else
            {
                // Skip unsupported values, null included, and report via callback.
                var type = kvp.Value?.GetType();
                // Prefers the full type name and falls back to the short one; a null value is
                // reported with the type name "null".
                unsupported(kvp.Key, type?.FullName ?? type?.Name ?? "null");
            }
        }
    }

    /// <summary>
    /// Builds the common envelope properties. Platform maps of the right shape are translated;
    /// anything else (a full user agent, an empty value) is dropped rather than invented.
    /// schema_version is always set: the client is the sole source of truth for it.
    /// </summary>
    internal static Dictionary<string, object?> Build(
        string? devicePlatform, string? corePlatform, bool coreIsZalsabexOS,
        int? appBuild, string? appChannel)
    {
        var props = new Dictionary<string, object?>();

        // Device platform is always mapped with coreIsZalsabexOS false; that flag only applies to
        // the core platform.
        var device = AnalyticsPlatform.Map(devicePlatform, coreIsZalsabexOS: false);
        if (device is not null) props["device_platform"] = device;

        var core = AnalyticsPlatform.Map(corePlatform, coreIsZalsabexOS);
        if (core is not null) props["core_platform"] = core;

        // Zero or negative builds are dropped, the same as a missing build.
        if (appBuild is { } build && build > 0) props["app_build"] = build;
        if (!string.IsNullOrEmpty(appChannel)) props["app_channel"] = appChannel;

        // Set last and unconditionally, so it is present even when every optional field was
        // dropped.
        props["schema_version"] = 1;

        return props;
    }
}
