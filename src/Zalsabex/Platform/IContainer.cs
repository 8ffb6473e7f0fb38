/*
 * Declares a service container, the wiring that builds one, and the static factory that accessors
 * implement.
 */
namespace Zalsabex.Platform
{
    public interface IContainer
    {
        T Resolve<T>() where T : class;
    }

    public interface IPlatformAccess<TSelf>
    {
        static abstract TSelf Create(IContainer container);
    }

    public interface IPlatformWiring
    {
        IContainer CreateContainer();
    }
}
