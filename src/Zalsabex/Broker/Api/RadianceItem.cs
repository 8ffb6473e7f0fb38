/*
 * Controls the filter applied to an item: a choice among AvailableFilters, a mix level and a
 * target curve each guarded by a Supports flag, a licensing flag, and a Changed event. Setters
 * report completion through callbacks.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RadianceItem
  {
    DataList<RadianceFilter> AvailableFilters {get;}

    bool IsLicensed {get;}

    bool SupportsMix {get;}
    double Mix {get;}
    void SetMix(double value, Base.ResultCallback cb_result);

    bool SupportsTargetCurve {get;}
    DataList<string> SupportedTargetCurves {get;}
    string TargetCurve {get;}
    void SetTargetCurve(string value, Base.ResultCallback cb_result);

    RadianceFilter Filter {get;}
    void SetFilter(RadianceFilter filter, Base.ResultCallback cb_result);

    event Action<RadianceItem> Changed;
  }
}
