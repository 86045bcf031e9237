/*
 * Tests EncryptIt with fixed salt and key values. A five-character string must encrypt to ten
 * uppercase hex digits and decrypt back, and the byte overloads must give the same cipher as the
 * string ones. Changing the salt passed to a call, or one of the constructor's keys, must change
 * the cipher.
 */
using System.Text;
using Xunit;

namespace Swiss.Tests
{
    public class EncryptItTests
    {
        [Fact]
        public void EncryptsAndDecryptsStringsAndBytesAsHex()
        {
            using (EncryptIt crypt = new EncryptIt(new SaltAndKeys(4711, 52845, 22719)))
            {
                string cipher = crypt.Encrypt("Swiss");
                Assert.Matches("^[0-9A-F]{10}$", cipher);
                Assert.NotEqual("5377697373", cipher);
                Assert.Equal("Swiss", crypt.Decrypt(cipher));

                byte[] plain = Encoding.ASCII.GetBytes("Swiss");
                Assert.Equal(cipher, crypt.Encrypt(plain));
                byte[] result = null;
                // The byte overload fills the array passed by ref, which starts out null.
                crypt.Decrypt(cipher, ref result);
                Assert.Equal(plain, result);
            }
        }

        [Fact]
        public void KeyAndSaltsChangeTheCipher()
        {
            EncryptIt crypt = new EncryptIt(4711, 52845, 22719);
            string cipher = crypt.Encrypt("Swiss");

            Assert.NotEqual(cipher, crypt.Encrypt("Swiss", 4712));
            Assert.NotEqual(cipher, new EncryptIt(4711, 52846, 22719).Encrypt("Swiss"));
            Assert.Equal("Swiss", crypt.Decrypt(crypt.Encrypt("Swiss", 4712), 4712));
            // Decrypting with a salt other than the one used to encrypt must not give the plain
            // text back.
            Assert.NotEqual("Swiss", crypt.Decrypt(cipher, 4712));
        }
    }
}
