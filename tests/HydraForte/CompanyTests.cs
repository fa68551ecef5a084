/*
 * Reads the owning company, its user accounts and their logged-on sessions from SSCommon tables
 * and HM.KH. Two company-data rows are inserted, and the test expects CompanyData.Get to return
 * the one whose range has not ended, with its contact resolved through ContactGuid. Company.Get
 * reads the HM.KH row with Id 1 and formats its address. Sessions in STLoggedOnUsers belong to a
 * user through UserId; the test expects IsLogged for the user who has sessions and not for the
 * disabled user who has none.
 */
using System;
using System.Linq;
using Hydra.Forte;
using Tests.Worm;
using Worm;
using Xunit;

namespace Tests.HydraForte
{
    [Collection("Worm")]
    public sealed class CompanyTests
    {
        [Fact]
        public void ReadsCompanyDataUsersAndTheirSessions()
        {
            ForteDb.Open();
            Guid contact = Guid.NewGuid();
            // The contact is linked from the current company-data row through ContactGuid.
            ForteDb.Insert("SSCommon.STContacts", new { Guid = contact, Name = "Centrala" });
            ForteDb.Insert("SSCommon.STCompanyData", new { Name = "Stara Firma", ShortName = "STARA", BeginDate = new DateTime(2000, 1, 1), EndDate = new DateTime(2019, 12, 31) });
            ForteDb.Insert("SSCommon.STCompanyData", new { Name = "Lorvirix Sp. z o.o.", ShortName = "LORVIRIX", NIP = "6760000000", ContactGuid = contact,
                BeginDate = new DateTime(2020, 1, 1), EndDate = new DateTime(2099, 12, 31) });
            ForteDb.Insert("HM.KH", new { Id = 1, nazwa = "Lorvirix", nazwisko = "6760000000", miejscowosc = "Kraków", kodpocz = "30-002", ulica = "Krótka", dom = "7" });
            int admin = ForteDb.Insert("SSCommon.STUsers", new { LoginName = "ADMIN", Description = "Administrator", ActiveFrom = new DateTime(2020, 1, 1), ActiveTo = new DateTime(2099, 1, 1) });
            ForteDb.Insert("SSCommon.STUsers", new { LoginName = "MAGAZYN", Disabled = true });
            ForteDb.Insert("SSCommon.STLoggedOnUsers", new { UserId = admin, SessionId = "S-1", MachineName = "KASA1", OSUserName = "jan", LogonTime = new DateTime(2026, 1, 5, 8, 0, 0) });
            ForteDb.Insert("SSCommon.STLoggedOnUsers", new { UserId = admin, SessionId = "S-2", MachineName = "BIURO", OSUserName = "jan", LogonTime = new DateTime(2026, 1, 5, 9, 0, 0) });

            var companyData = CompanyData.Get();
            // The earlier row's range has already ended, so only the second row must be returned.
            Assert.Equal("LORVIRIX", companyData.Shortcut);
            Assert.Equal("Centrala", companyData.Contact.Name);
            var company = Company.Get();
            Assert.Equal("Lorvirix", company.Name);
            // ToString gives the place, then street and house number.
            Assert.Equal("Kraków, Krótka 7", company.ToString());

            // The id from the second user insert is not kept, so users are found by LoginName.
            var user = DbObject<User>.Get(u => u.LoginName == "ADMIN");
            Assert.True(user.IsLogged);
            // Sessions come back in no fixed order, hence OrderBy before comparing.
            Assert.Equal(new[] { "BIURO", "KASA1" }, user.Sessions.Select(s => s.MachineName).OrderBy(m => m));
            // User.Name reads as the login name, not the Description column.
            Assert.Equal("ADMIN", user.Sessions.First().User.Name);
            var storeman = DbObject<User>.Get(u => u.LoginName == "MAGAZYN");
            Assert.True(storeman.IsDisabled);
            Assert.False(storeman.IsLogged);
        }
    }
}
