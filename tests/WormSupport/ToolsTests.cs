/*
 * Checks the hashing and encryption helpers. AesCrypto built with null gives different output each
 * time it encrypts the same text, yet decrypts both the raw and the Base64 forms back to the
 * original, including non-ASCII characters.
 */
using Worm.Tools;
using Xunit;

namespace Tests.WormSupport
{
    public sealed class ToolsTests
    {
        [Fact]
        public void PasswordHashAndStoredCredentials()
        {
            // users' password hashes stay comparable between runs: SHA-1 in Base64
            Assert.Equal("qZk+NkcGgWq6PiVxeFDCbJzQ2J0=", ShaHash.ComputeBase64("abc"));

            var stored = new AesCrypto(null).Encrypt("hasło źródła");
            Assert.NotEqual(stored, new AesCrypto(null).Encrypt("hasło źródła"));
            Assert.Equal("hasło", new AesCrypto(null).DecryptBase64String(new AesCrypto(null).EncryptToBase64String("hasło")));
            Assert.Equal("hasło źródła", new AesCrypto(null).Decrypt(stored));
        }
    }
}
