using System;

namespace Zalsabex.Broker
{
    /// <summary>
    /// The maintenance-window events that scheduled work follows (BackgroundWork raises them).
    /// </summary>
    public interface IScheduledWorkSource
    {
	event Action ScheduledWorkTime;
	event Action WindowOpened;
	event Action WindowClosed;
    }
}
