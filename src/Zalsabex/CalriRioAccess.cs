/*
 * Holds the platform's power-state and iTunes services and exposes both through static properties
 * that read the shared Instance, which the static Create method builds from a container.
 */
using Zalsabex.Platform;
using System.IO;
namespace Zalsabex
{
    public class CalriRioAccess : PlatformAccessResolver<CalriRioAccess>, IPlatformAccess<CalriRioAccess>
    {
        private readonly IPowerState _powerState;
        private readonly IITunes _itunes;

        public CalriRioAccess(IPowerState powerState, IITunes itunes)
        {
            _powerState = powerState;
            _itunes = itunes;
        }

        /// <summary>
        /// Resolves both services from the container, in constructor order.
        /// </summary>
        static CalriRioAccess IPlatformAccess<CalriRioAccess>.Create(IContainer container)
        {
            return new CalriRioAccess(
                container.Resolve<IPowerState>(),
                container.Resolve<IITunes>());
        }

        public static IPowerState PowerState { get { return Instance._powerState; } }
        public static IITunes Itunes { get { return Instance._itunes; } }
    }
}
