/*
 * Represents a running measurement on an endpoint, exposing whether it is playing, a description
 * key, an optional volume and a Cancel call.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
    {
    [ByRef]
    public interface RadianceMeasurement
    {
        Endpoint          Endpoint            { get; }
        bool              IsPlaying           { get; }
        string            DescriptionKey      { get; }
        double?           Volume              { get; }
        void              Cancel              ( );
        event Action<RadianceMeasurement> Changed;
    }
}
