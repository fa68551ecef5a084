/*
 * Reads a contractor with its credit limit, postal addresses and contact from SSCommon tables,
 * where everything hangs off one contact Guid. The addresses and the tele-IT contact refer to the
 * contact through ContactGuid; the contact names its main address and main tele-IT contact, and
 * the contractor refers to the contact. Contractor.Get resolves this chain both ways, including
 * from an address back to its contractor.
 */
using System;
using System.Linq;
using Hydra.Core;
using Hydra.Forte;
using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.HydraForte
{
    [Collection("Worm")]
    public sealed class ContractorTests
    {
        [Fact]
        public void ReadsContractorWithAddressesAndContact()
        {
            ForteDb.Open();
            // The Guids are made up front because the rows refer to each other.
            Guid contact = Guid.NewGuid(), phone = Guid.NewGuid(), billing = Guid.NewGuid(), contractorGuid = Guid.NewGuid();
            ForteDb.Insert("SSCommon.STPostOfficeAddresses", new { Guid = billing, ContactGuid = contact, AddressName = "adres domyślny",
                Place = "Kraków", PostCode = "30-001", Street = "Długa", HouseNo = "5", ApartmentNo = "2", Country = "PL" });
            ForteDb.Insert("SSCommon.STPostOfficeAddresses", new { Guid = Guid.NewGuid(), ContactGuid = contact, AddressName = "magazyn",
                Place = "Wieliczka", PostCode = "32-020", Street = "Polna", HouseNo = "1", Country = "PL" });
            ForteDb.Insert("SSCommon.STTeleItContacts", new { Guid = phone, ContactGuid = contact, Name = "biuro", Telephone1 = "+48 12 345 67 89", Email1 = "biuro@alu.pl" });
            // MainPostOfficeAddress = billing makes the first address the default one.
            ForteDb.Insert("SSCommon.STContacts", new { Guid = contact, Name = "Alu-Bud", MainPostOfficeAddress = billing, MainTeleItContact = phone });
            ForteDb.Insert("SSCommon.StContractors", new { Guid = contractorGuid, Shortcut = "ALUBUD", Name = "Alu-Bud Sp. z o.o.", NIP = "6762000000",
                ContactGuid = contact, LimitFlag = true, LimitAmount = 15000.0, LimitCurrency = "PLN" });

            var contractor = Contractor.Get("ALUBUD");

            Assert.Equal("Alu-Bud Sp. z o.o.", contractor.Name);
            // With LimitFlag set, LimitAmount and LimitCurrency form the limit as one currency
            // value.
            Assert.Equal(new CurrencyValue(15000m, "PLN"), contractor.Limit);
            // Both addresses of the contact come back, in any order.
            Assert.Equal(new[] { "Kraków", "Wieliczka" }, contractor.Addresses.Select(a => a.Place).OrderBy(p => p));
            // "{CP}" gives post code and place, "{SN}" the street with house/apartment number.
            Assert.Equal("30-001 Kraków, Długa 5/2", contractor.DefaultAddress.ToString("{CP}, {SN}"));
            Assert.Equal("Alu-Bud", contractor.Contact.Name);
            Assert.Equal("biuro@alu.pl", contractor.Contact.TeleItContact.Email1);
            Assert.Equal("Długa", contractor.Contact.Address.Street);
            // Navigates from the contact's address back to the contractor that shares the contact.
            Assert.Equal("ALUBUD", contractor.Contact.Address.Contractor.Shortcut);
        }
    }
}
