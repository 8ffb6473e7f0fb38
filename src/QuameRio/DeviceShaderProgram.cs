using System;
using System.Collections.Generic;

namespace QuameRio
{
    /// <summary>
    /// A shader program compiled on the device for a widget's own fragment code, with the uniform
    /// values the widget sets by name.
    /// </summary>
    public interface DeviceShaderProgram : IDisposable
    {
        uint Id { get; }
        Dictionary<string, object> UniformDict { get; set; }
    }
}
