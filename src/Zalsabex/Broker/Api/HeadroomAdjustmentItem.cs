using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Each setting has a Supports flag; read it before showing or setting the value.
    /// </summary>
    [ByRef]
    public interface HeadroomAdjustmentItem
    {
        /// <summary>
        /// When false, ClippingIndicator and SetClippingIndicator do not apply.
        /// </summary>
        bool            SupportsClippingIndicator   {      get; }
        // NB: granted permission needed
        bool            ClippingIndicator           {      get; }

        /// <summary>
        /// Completion or failure is reported through cb_result.
        /// </summary>
        void            SetClippingIndicator(bool enable, Base.ResultCallback cb_result);

        /// <summary>
        /// When false, the gain range and SetGainDb do not apply.
        /// </summary>
        bool            SupportsGainDb              {      get; }
        // <= 0
        double          MinGainDb                   {      get; }
        // >= 0 
        double          MaxGainDb                   {      get; }
        // this is the recommended value to use with Kontrol's UI
        // Once this is caught up, the defaults and/or practical range of values can be widened
        double          GainDbStep                  {      get; }
        /// <summary>
        /// Always lies between MinGainDb and MaxGainDb, so 0 dB is always in range.
        /// </summary>
        double          GainDb                 {      get; }
        // err on the side of the nearest valid
        // only sent when the value changes
        void            SetGainDb(double db, Base.ResultCallback cb_result);

        /// <summary>
        /// Raised on any change to support flags, range or current values.
        /// </summary>
        event Action<HeadroomAdjustmentItem>        Changed;
    }
}
