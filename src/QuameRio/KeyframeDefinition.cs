/*
 * Builds one named animation curve from its stop children. AddStop collects the raw stop
 * definitions in the order they arrive. OnLoaded, which the attribute names as the load hook,
 * validates those stops, resolves each stop's pose on top of the previous one and resolves each
 * easing once. It then registers the definition under its name in the shared LoadContext keyframe
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Zendazo;

namespace QuameRio;

/// <summary>Loads one ordered 0-100 keyframe animation curve.</summary>
[ZendazoObject("keyframe", Toplevel = true, OnLoaded = nameof(OnLoaded))]
public sealed class KeyframeDefinition
{
    private readonly LoadContext _loadcontext;
    private IReadOnlyList<KeyframeStop>? _stops;
    /// <summary>
    /// Raw stops in arrival order; OnLoaded relies on that order and nothing sorts it.
    /// </summary>
    private readonly List<KeyframeStopDefinition> _definitions = new();

    [ZendazoConstructor]
    public KeyframeDefinition(LoadContext loadcontext) => _loadcontext = loadcontext;

    [ZendazoProperty("name", Required = true, RegistryName = "keyframe")]
    public string? Name { get; set; }

    /// <summary>
    /// Throws until OnLoaded has finished, and keeps throwing if OnLoaded threw, so a partial curve
    /// is never sampled.
    /// </summary>
    public IReadOnlyList<KeyframeStop> Stops => _stops ?? throw new InvalidOperationException("Keyframe definition has not been loaded.");

    [ZendazoChildObject("stop", Count = ChildCount.OneOrMore)]
    public void AddStop(KeyframeStopDefinition stop)
    {
        if (stop == null)
        {
            throw new ArgumentNullException(nameof(stop));
        }
        _definitions.Add(stop);
    }

    public void OnLoaded()
    {
        if (string.IsNullOrWhiteSpace(Name))
        {
            throw new ArgumentException("Keyframe name is required.", nameof(Name));
        }
        // The trimmed name is the cache key, so names that differ only in surrounding spaces
        // collide.
        Name = Name.Trim();
        if (_definitions.Count < 2)
        {
            throw new InvalidOperationException("A keyframe definition requires at least two stops.");
        }

        var stops = new List<KeyframeStop>(_definitions.Count);
        // Each stop resolves on top of the previous stop's pose, and the first on the identity
        // pose, so a property a stop leaves unset keeps its earlier value.
        var previousPose = TransitionPoses.Identity;
        // Starting below 0 lets a first stop at exactly 0 pass the strictly-increasing check;
        // stops at 0, 50, 50 fail on the third.
        var previousPercentage = -1d;
        for (var i = 0; i < _definitions.Count; i++)
        {
            var definition = _definitions[i];
            ValidatePercentage(definition.Percentage);
            if (definition.Percentage <= previousPercentage)
            {
                throw new InvalidOperationException("Keyframe stop percentages must be strictly increasing.");
            }

            var pose = definition.Resolve(previousPose);
            var easing = definition.Easing;
            var easingFunc = default(Func<double, double>);
            var invalidEasing = false;
            // A name that fails to resolve leaves a null func with the flag set, so sampling falls
            // back to another easing.
            if (easing != null)
            {
                try
                {
                    easingFunc = Tween.Get(easing).GetPos;
                }
                catch (ArgumentException)
                {
                    // An unknown or malformed easing is flagged and ignored when sampling.
                    invalidEasing = true;
                }
            }
            stops.Add(new KeyframeStop(definition.Percentage, pose, easing, easingFunc, invalidEasing));
            previousPose = pose;
            previousPercentage = definition.Percentage;
        }
        if (stops[0].Percentage != 0 || stops[stops.Count - 1].Percentage != 100)
        {
            throw new InvalidOperationException("Keyframe stops must start at 0 and end at 100.");
        }

        if (_loadcontext.KeyframeCache.ContainsKey(Name))
        {
            throw new Exception("can't not have more than one keyframe named: " + Name);
        }
        // Stops is set only after every check has passed, just before registration, so a
        // definition that threw has no readable stops and no cache entry.
        _stops = new ReadOnlyCollection<KeyframeStop>(stops);
        _loadcontext.KeyframeCache[Name] = this;
    }

    private static void ValidatePercentage(double percentage)
    {
        if (!double.IsFinite(percentage) || percentage < 0 || percentage > 100)
        {
            throw new ArgumentOutOfRangeException(nameof(percentage), "Keyframe stop percentage must be finite and between 0 and 100.");
        }
    }
}
