using System;
using System.Collections.Generic;
using Microsoft.Extensions.DependencyInjection;

namespace Zalsabex.Platform
{
    /// <summary>
    /// Declares one executable's seam wiring. The common "registered once, handed out by the
    /// composition root" case is <see cref="Register{TSeam,TImpl}"/> (a singleton).
    /// </summary>
    public sealed class ContainerBuilder
    {
        private readonly ServiceCollection _services = new ServiceCollection();

        public ContainerBuilder RegisterSingleton<TImpl>(Func<TImpl> factory) where TImpl : class
        {
            _services.AddSingleton(_ => Construct(factory));
            return this;
        }

        public ContainerBuilder RegisterTransient<TImpl>(Func<TImpl> factory) where TImpl : class
        {
            _services.AddTransient(_ => Construct(factory));
            return this;
        }

        public ContainerBuilder Register<TSeam, TImpl>() where TSeam : class where TImpl : class, TSeam
        {
            // The seam forwards to the TImpl registration, so TImpl must itself be registered
            // (RegisterSingleton or RegisterTransient), or GetRequiredService throws at first
            // resolve.
            _services.AddSingleton<TSeam>(sp => sp.GetRequiredService<TImpl>());
            return this;
        }

        public ContainerBuilder RegisterProvided<TSeam, TImpl>()
            where TSeam : class where TImpl : class, TSeam
        {
            // Each resolve goes back to the TImpl registration, so the lifetime actually seen is
            // whatever TImpl was registered with.
            _services.AddTransient<TSeam>(sp => sp.GetRequiredService<TImpl>());
            return this;
        }

        public IContainer Build() => new ServiceProviderContainer(_services.BuildServiceProvider());

        // A registration's factory handing back a type that -- somewhere down its
        // constructor chain -- asks for that same registration again would recurse
        // until the stack gave out, which reads as a crash inside Microsoft.Extensions,
        // not as the wiring bug it is. The set is per-thread because construction is
        // synchronous; resolving TImpl from some other thread's constructor is legitimate.
        [ThreadStatic]
        private static HashSet<Type> _underConstruction;

        private static TImpl Construct<TImpl>(Func<TImpl> factory) where TImpl : class
        {
            // The set is created lazily because a [ThreadStatic] field initializer would run only
            // on the first thread; every other thread would see null.
            var underConstruction = _underConstruction ??= new HashSet<Type>();
            if (!underConstruction.Add(typeof(TImpl)))
            {
                throw new PlatformCompositionException(
                    $"'{typeof(TImpl).FullName}' was asked for while its own constructor was still running, " +
                    $"so building it would loop forever. That constructor, or something it calls, asks for " +
                    $"'{typeof(TImpl).FullName}' again.");
            }
            // Removing in finally keeps a failed factory from leaving its type marked, which would
            // make every later resolve on this thread report a false cycle.
            try { return factory(); }
            finally { underConstruction.Remove(typeof(TImpl)); }
        }

        private sealed class ServiceProviderContainer : IContainer
        {
            private readonly IServiceProvider _provider;
            public ServiceProviderContainer(IServiceProvider provider) => _provider = provider;

            /// <summary>
            /// GetService returns null for an unregistered type; that null is turned into a wiring
            /// error naming the seam.
            /// </summary>
            public T Resolve<T>() where T : class =>
                _provider.GetService(typeof(T)) as T
                ?? throw new PlatformCompositionException(
                    $"Seam '{typeof(T).FullName}' is not registered by this executable's PlatformWiring.");
        }
    }
}
