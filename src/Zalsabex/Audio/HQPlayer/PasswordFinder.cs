/*
 * Supplies a fixed password to BouncyCastle's PEM reader through IPasswordFinder, handing back a
 * new char array on each call.
 */
using Org.BouncyCastle.OpenSsl;

namespace Zalsabex.Audio.HQPlayer
{
    internal class PasswordFinder : IPasswordFinder
    {
        private string password;

        public PasswordFinder(string password)
        {
            this.password = password;
        }

        public char[] GetPassword()
        {
            return (password.ToCharArray());
        }
    }
}
