using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Automation;

// One frame tracked by the automation layer.
internal sealed class AutomationFrame
{
    public string Id;
    public string PubId;
    public int Placement;
    public object Token;
    public string Url;
    public bool IsTop;
    public bool DetectsClosedShadow;
    public bool SendOnly;
    public JObject Tree;            // last read tree
    public int RefreshId;
    public bool RefreshAgain;
    public string ParentFrameId;
    public string OwnerInstanceId;
}
