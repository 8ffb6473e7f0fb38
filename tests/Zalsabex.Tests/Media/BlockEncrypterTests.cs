/*
 * Encrypts one all-zero block of a file at two block indexes, expects different output, then
 * decrypts the second with the same file and index to get the plain block back.
 */
using Xunit;
using Zalsabex.Media.FTMSIB;

namespace Zalsabex.Tests.Media
{
    public class BlockEncrypterTests
    {
        [Fact]
        public void EqualBlocksOfAFileGetDifferentPads()
        {
            var encrypter = new BlockEncrypter(32768);
            var file = encrypter.NewFile();
            var plain = new byte[32768];

            var first = encrypter.Encrypt(plain, file, 0);
            var second = encrypter.Encrypt(plain, file, 1);

            Assert.NotEqual(first, second);
            // Decrypt takes the block by ref, so the assertion below reads the result from second
            // itself.
            encrypter.Decrypt(ref second, file, 1);
            Assert.Equal(plain, second);
        }
    }
}
