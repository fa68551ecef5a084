/*
 * Checks two parts of Hydra.Core that need no ERP data: address formatting with serialisation, and
 * credentials encrypted and decrypted with a key. Neither test uses the database, and the class
 * has no constructor calling Erp.Use.
 */
using Hydra.Core;
using Hydra.Enova;
using Tests.Worm;
using Worm.Tools;
using Xunit;

namespace Tests.Hydra
{
    [Collection("Worm")]
    public sealed class HydraCoreTests
    {
        [Fact]
        public void AddressIsFormattedAndSerialisedBackAndForth()
        {
            var address = new Address { Country = "PL", PostCode = "61-001", Place = "Poznań", Street = "Długa", HouseNo = "12", ApartmentNo = "3" };

            // With no format the address shows the place, then the street with house/apartment
            // number; "{F}" puts the street first and adds the post code before the place.
            Assert.Equal("Poznań, Długa 12/3", AddressFormatter.Format(address));
            Assert.Equal("Długa 12/3, 61-001 Poznań", AddressFormatter.Format(address, "{F}"));

            var copy = AddressFormatter.Deserialize<Address>(AddressFormatter.Serialize(address));
            // PostCodeInt drops the dash, so "61-001" becomes 61001.
            Assert.Equal(61001, copy.PostCodeInt);
            Assert.Equal("Długa 12/3, 61-001 Poznań", AddressFormatter.Format(copy, "{F}"));
        }

        [Fact]
        public void CredentialRoundTripsThroughCryptoOnlyWithTheSameKey()
        {
            // The password holds a tab, so the round trip must preserve control characters.
            var credential = new SessionCredential("Firma", "jan", "ta\tjne", true);

            var text = credential.Serialize(new AesCrypto("klucz"));

            Assert.DoesNotContain("jan", text);
            // The expected credential is built without the fourth argument and must still compare
            // equal.
            Assert.Equal(new SessionCredential("Firma", "jan", "ta\tjne"), SessionCredential.Deserialize(new AesCrypto("klucz"), text));
            // A wrong key gives back a credential with a null User instead of throwing.
            Assert.Null(SessionCredential.Deserialize(new AesCrypto("inny"), text).User);
        }
    }
}
