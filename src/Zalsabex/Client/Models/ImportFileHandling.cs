/*
 * Lists three ways of handling a file on import: audio, image or plain add.
 */
namespace Zalsabex.Client.Models;

public enum ImportFileHandling
{
	AudioWithEmbeddedCover,
	ImageWithDimensions,
	PlainAdd
}
