namespace Zalsabex.Platform
{
    /// <summary>
    /// The constraint makes each derived type pass itself as TSelf and supply the static Create, so
    /// each has its own static fields.
    /// </summary>
    public abstract class PlatformAccessResolver<TSelf> where TSelf : PlatformAccessResolver<TSelf>, IPlatformAccess<TSelf>
    {
        private static readonly object Gate = new();
        private static TSelf _self;
        private static bool _building;

        protected PlatformAccessResolver()
        {
        }
    }
}
