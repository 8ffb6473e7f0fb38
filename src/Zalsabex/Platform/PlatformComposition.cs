/*
 * Lets a process name, through an assembly attribute, the IPlatformWiring that builds its single
 * container, and builds that container lazily on first read. PlatformContainer.Current picks the
 * wiring, creates it through its public parameterless constructor, and keeps the container its
 * CreateContainer returns. PlatformAccessResolver reads Current when a facade is first created. Of
 * the attributes declared here, only PlatformWiringAttribute is read in this file.
 * InstanceProvider defers resolving a service until each Get call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Zalsabex.Platform
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class PlatformLibraryAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PlatformDemandAttribute : Attribute
    {
        public PlatformDemandAttribute(Type accessClass)
        {
            AccessClass = accessClass;
        }

        public Type AccessClass { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PlatformCellAttribute : Attribute
    {
        public PlatformCellAttribute(Type seam, Type implementation)
        {
            Seam = seam;
            Implementation = implementation;
        }

        public Type Seam { get; }

        public Type Implementation { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class PlatformWiringAttribute : Attribute
    {
        /// <summary>
        /// The annotation keeps the named type's public parameterless constructor through trimming,
        /// because Activator.CreateInstance reaches that constructor only by reflection.
        /// </summary>
        public PlatformWiringAttribute([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type wiringType)
        {
            WiringType = wiringType;
        }

        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)]
        public Type WiringType { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class PlatformWiringSupplementAttribute : Attribute
    {
        public PlatformWiringSupplementAttribute(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class NoPlatformWiringAttribute : Attribute
    {
        public NoPlatformWiringAttribute(string reason)
        {
            Reason = reason;
        }

        public string Reason { get; }
    }

    /// <summary>
    /// Holds the container rather than a resolved object, so every Get resolves again; whether that
    /// yields the same object is up to the container.
    /// </summary>
    public sealed class InstanceProvider<T>
        where T : class
    {
        private IContainer _container;

        public InstanceProvider(IContainer container)
        {
            _container = container;
        }

        public T Get()
        {
            return _container.Resolve<T>();
        }
    }

    internal static class PlatformContainer
    {
        /// <summary>
        /// Current uses the same pattern as PlatformAccessResolver.Instance: a volatile fast path,
        /// then a lock, a second check, and a flag that catches reentrant reads.
        /// </summary>
        private static readonly object Gate = new();

        private static IContainer _current;

        private static bool _building;

        internal static IContainer Current
        {
            get
            {
                IContainer local = Volatile.Read(ref _current);
                if (local is not null)
                {
                    return local;
                }

                lock (Gate)
                {
                    local = _current;
                    if (local is null)
                    {
                        // Because the lock is reentrant, a wiring that reads Current during
                        // CreateContainer, directly or through a facade's Instance, arrives here
                        // on the same thread with the flag set.
                        if (_building)
                        {
                            throw new PlatformCompositionException("The platform container was read while it was being built. "
                                + "A wiring cannot reach a facade or resolve a seam while it composes.");
                        }

                        _building = true;
                        try
                        {
                            // The loaded-assembly list is passed as a delegate, so the AppDomain
                            // is enumerated only when the entry assembly declares no wiring.
                            local = Build(SelectWiring(
                                Assembly.GetEntryAssembly(),
                                () => AppDomain.CurrentDomain.GetAssemblies()));
                            Volatile.Write(ref _current, local);
                        }
                        finally
                        {
                            // The flag is cleared even on failure, so a later read attempts the
                            // build again.
                            _building = false;
                        }
                    }

                    return local;
                }
            }
        }

        /// <summary>
        /// The entry assembly's declaration wins outright, even if other loaded assemblies declare
        /// one too, and a null entry is tolerated through the null-conditional operator. Without an
        /// entry declaration, the loaded assemblies decide: zero carriers throws, one is returned,
        /// and two or more throw with every carrier's name listed.
        /// </summary>
        internal static PlatformWiringAttribute SelectWiring(Assembly entry, Func<IReadOnlyList<Assembly>> loaded)
        {
            PlatformWiringAttribute declared = entry?.GetCustomAttribute<PlatformWiringAttribute>();
            if (declared is not null)
            {
                return declared;
            }

            // Only assemblies already loaded when this runs are seen; one that loads later does
            // not count.
            List<(Assembly Assembly, PlatformWiringAttribute Wiring)> carriers = loaded()
                .Select(a => (Assembly: a, Wiring: a.GetCustomAttribute<PlatformWiringAttribute>()))
                .Where(x => x.Wiring is not null)
                .ToList();

            if (carriers.Count > 1)
            {
                throw new PlatformCompositionException("More than one loaded assembly declares a platform wiring: "
                    + string.Join(", ", carriers.Select(c => "'" + c.Assembly.GetName().Name + "'"))
                    + ". A process composes once, so exactly one may. This usually means a test project hand-wrote a wiring and also "
                    + "references an executable that generated one; reference the library under test rather than the executable.");
            }

            if (carriers.Count == 1)
            {
                return carriers[0].Wiring;
            }

            throw new PlatformCompositionException("No assembly in this process declares a platform wiring. The entry assembly is '"
                + (entry?.GetName().Name ?? "<none>")
                + "'. Add [assembly: PlatformWiring(typeof(YourWiring))] beside an IPlatformWiring implementation, in the executable or -- "
                + "under a test host, where the entry assembly is the runner -- in the test project itself. Scanning for one is not an option: the linker removes a type nothing references.");
        }

        private static IContainer Build(PlatformWiringAttribute declared)
        {
            // CreateInstance throws on its own if the type has no public parameterless
            // constructor, so this check catches only a created object that does not implement
            // IPlatformWiring.
            if (Activator.CreateInstance(declared.WiringType) is not IPlatformWiring wiring)
            {
                throw new PlatformCompositionException("'" + declared.WiringType.FullName + "', named by [assembly: PlatformWiring], does not implement IPlatformWiring.");
            }

            // Current caches whatever this returns; a null result leaves _current null, so the
            // next read builds again.
            return wiring.CreateContainer();
        }
    }

    public sealed class PlatformCompositionException : Exception
    {
        public PlatformCompositionException(string message) : base(message)
        {
        }
    }
}
