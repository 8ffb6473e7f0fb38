namespace Zendazo.Api
{
	/// <summary>Turns one captured frame (RGBA, top row first) into the base64 image the frame stream sends.</summary>
	public interface IFrameStreamEncoder
	{
		string EncodeBase64(byte[] rgbaPixels, int width, int height);
	}
}
