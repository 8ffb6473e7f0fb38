using Newtonsoft.Json.Linq;

namespace QuameRio.WebView.Automation;

// One engine reply: success flag, error text, payload, and whether a target may still be held.
public sealed class AutomationReply
{
    public bool Ok;
    public string Error;
    public JToken Data;
    public bool MayHaveHeldTarget;
}
