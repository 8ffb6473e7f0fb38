/*
 * Wraps a CustomShader built from the target's OpenGL capabilities; Id and UniformDict pass
 * through to it, and Dispose releases it and clears the reference so Id reads 0.
 */
using System;
using System.Collections.Generic;

namespace QuameRio;

public class OpenGlShaderProgram: DeviceShaderProgram, IDisposable
{
	public uint Id => GlShader is null ? 0 : (uint)GlShader.Id;

	public Dictionary<string, object> UniformDict
	{
		get => GlShader.UniformDict;
		set => GlShader.UniformDict = value;
	}
	
	public CustomShader GlShader { get; private set; }

	public OpenGlShaderProgram(DeviceTarget deviceTarget, string name, string source)
	{
		GlShader = new(deviceTarget.OpenGlCapabilities, name, source);
	}

	public void Dispose()
	{
		GlShader?.Dispose();
		GlShader = null;
	}
}
