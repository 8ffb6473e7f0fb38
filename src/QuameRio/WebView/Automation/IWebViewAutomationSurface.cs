using System;

namespace QuameRio.WebView.Automation;

/// <summary>A web view surface that can run the automation agent in its pages and talk to each frame.</summary>
public interface IWebViewAutomationSurface
{
    /// <summary>True where the agent script runs in the page's own script world.</summary>
    bool AgentSharesPageWorld { get; }

    /// <summary>Injects <paramref name="agentJs"/> into every frame; messages come back as (frame, json, from main frame).</summary>
    void EnableAutomation(string agentJs, Action<object, string, bool> onAgentMessage, Action<object> onFrameGone);

    void DisableAutomation();

    void SendToFrame(object frameToken, string json);
}
