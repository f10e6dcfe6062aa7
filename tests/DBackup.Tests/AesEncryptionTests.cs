/*
 * Checks that the string extension methods TryEncrypt and TryDecrypt round-trip a value, and that
 * TryDecrypt returns false and a null output for text that TryEncrypt never produced.
 */
using Xunit;

namespace DBackup.Tests
{
    public class AesEncryptionTests
    {
        [Fact]
        public void EncryptedValueDecryptsBack()
        {
            Assert.True("heslo123".TryEncrypt(out string encrypted));
            Assert.NotEqual("heslo123", encrypted);
            Assert.True(encrypted.TryDecrypt(out string decrypted));
            Assert.Equal("heslo123", decrypted);
        }

        [Fact]
        public void DecryptOfForeignValueFails()
        {
            Assert.False("not encrypted".TryDecrypt(out string decrypted));
            Assert.Null(decrypted);
        }
    }
}
