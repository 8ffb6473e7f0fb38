/*
 * Maps an IOException to a coarse class such as disk full.
 */
using System.IO;

namespace Zalsabex.FileSystem;

public interface IIoErrorClassifier
{
	IoErrorClass Classify(IOException e);
}
