using System;

namespace Zalsabex.BitsManagement.Contracts
{
    /// <summary>
    /// On a bit interface: groups the bits under the path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = false)]
    public sealed class BitGroupAttribute : Attribute
    {
        /// <summary>
        /// Dotted path that names the group; a null or empty path throws, so every group has one.
        /// </summary>
        public string Path { get; }
        /// <summary>
        /// Optional list of values; left null unless the attribute sets it.
        /// </summary>
        public string[] Values { get; set; }
        public BitGroupAttribute(string path)
        {
            ArgumentException.ThrowIfNullOrEmpty(path);
            Path = path;
        }
    }

    /// <summary>
    /// On a bit property: declares a bit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class BitAttribute : Attribute
    {
        public string Description { get; }
        /// <summary>
        /// Optional; left null unless set on the attribute.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// True unless the bit opts out of being set from the command line.
        /// </summary>
        public bool AllowCommandLine { get; set; } = true;
        public BitAttribute(string description)
        {
            ArgumentException.ThrowIfNullOrEmpty(description);
            Description = description;
        }
    }

    /// <summary>
    /// On a bit property: applying the new value needs a process restart.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class RestartRequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// On a bit property of a numeric bit: the unit a value is expressed in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class UnitAttribute : Attribute
    {
        public string Unit { get; }
        public UnitAttribute(string unit)
        {
            ArgumentException.ThrowIfNullOrEmpty(unit);
            Unit = unit;
        }
    }

    /// <summary>
    /// On a bit property of an integer bit: the step between offered values; zero or negative
    /// throws.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class StepAttribute : Attribute
    {
        public int Step { get; }
        public StepAttribute(int step)
        {
            if (step <= 0) throw new ArgumentOutOfRangeException(nameof(step), "step must be positive");
            Step = step;
        }
    }

    /// <summary>
    /// On a bit property of an integer bit: the accepted bounds, inclusive; min equal to max is
    /// allowed, min above max throws.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class RangeAttribute : Attribute
    {
        public int Min { get; }
        public int Max { get; }
        public RangeAttribute(int min, int max)
        {
            if (min > max) throw new ArgumentOutOfRangeException(nameof(min), "min must not exceed max");
            Min = min;
            Max = max;
        }
    }

    /// <summary>
    /// On a bit property: the bounds a value is clamped to. A value equal to
    /// <see cref="Sentinel"/> is left as it is.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class ClampAttribute : Attribute
    {
        public int Min { get; }
        public int Max { get; }
        /// <summary>
        /// Defaults to 0, so a clamp that never sets it leaves 0 unclamped even when 0 lies outside
        /// Min..Max.
        /// </summary>
        public int Sentinel { get; set; }
        public ClampAttribute(int min, int max)
        {
            if (min > max) throw new ArgumentOutOfRangeException(nameof(min), "min must not exceed max");
            Min = min;
            Max = max;
        }
        /// <summary>
        /// A floor only: the value is clamped to min..int.MaxValue.
        /// </summary>
        public ClampAttribute(int min) : this(min, int.MaxValue)
        {
        }
    }

    /// <summary>
    /// On a bit property: the default written as JSON text; null or empty throws.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class DefaultJsonAttribute : Attribute
    {
        public string Json { get; }
        public DefaultJsonAttribute(string json)
        {
            ArgumentException.ThrowIfNullOrEmpty(json);
            Json = json;
        }
    }

    /// <summary>
    /// On a bit interface: a name this path went by in an older release.
    /// Repeatable: a path can have been renamed several times.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true, Inherited = false)]
    public sealed class TombstoneAttribute : Attribute
    {
        public string Name { get; }
        public string Reason { get; set; }
        public TombstoneAttribute(string name)
        {
            ArgumentException.ThrowIfNullOrEmpty(name);
            Name = name;
        }
    }

    /// <summary>
    /// Generic form of the range for non-int numerics; the check uses CompareTo, so an equal min
    /// and max is allowed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class RangeAttribute<T> : Attribute where T : struct, IComparable<T>
    {
        public T Min { get; }
        public T Max { get; }
        public RangeAttribute(T min, T max)
        {
            if (min.CompareTo(max) > 0) throw new ArgumentOutOfRangeException(nameof(min), "min must not exceed max");
            Min = min;
            Max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class ClampAttribute<T> : Attribute where T : struct, IComparable<T>
    {
        public T Min { get; }
        public T Max { get; }
        /// <summary>
        /// Defaults to default(T), which is then exempt from clamping.
        /// </summary>
        public T Sentinel { get; set; }
        public ClampAttribute(T min, T max)
        {
            if (min.CompareTo(max) > 0) throw new ArgumentOutOfRangeException(nameof(min), "min must not exceed max");
            Min = min;
            Max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false)]
    public sealed class StepAttribute<T> : Attribute where T : struct, IComparable<T>
    {
        public T Step { get; }
        public StepAttribute(T step)
        {
            // Positive means greater than default(T), e.g. 0 for int or 0.0 for double.
            if (step.CompareTo(default(T)) <= 0) throw new ArgumentOutOfRangeException(nameof(step), "step must be positive");
            Step = step;
        }
    }
}
