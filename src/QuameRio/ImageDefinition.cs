namespace QuameRio;

/// <summary>
/// Represents an image that has been loaded into a texture
/// and might or might not have been arranged with others
/// to share the same texture.
/// </summary>
public class ImageDefinition {
	/// <summary>
	/// X and Y give the image's offset inside Texture, which other images may share.
	/// </summary>
	public string        Name;
	public DeviceTexture Texture;
	public int           X;
	public int           Y;
	public int           Width;
	public int           Height;
	public double        Scale;
	public bool          HasAlpha;
	public bool          Smooth;
	public bool          Premultiplied;
}
