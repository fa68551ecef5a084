/*
 * Drives the web app through its pages as a signed-in user and checks the HTML it returns together
 * with the database rows and the Settings.ini that the requests leave behind. ConfigApp starts one
 * app and seeds its data once, and every test in ConfigurationTests shares that instance, so a
 * test that rebinds the seeded terminal T1 sets it back before it ends. Tests read rows back
 * through DbObject after Factory.ClearCaches, so they see what the app wrote and not objects
 * cached earlier. xUnit runs the classes of the Worm collection one after another, so they never
 * use the shared database at the same time.
 */
using System;
using System.IO;
using System.Linq;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Manufacture.Business;
using Worm;
using Xunit;
using Settings = Logistyka.Web.Settings;
using Location = Lorvirix.Manufacture.Location.Location;
using Device = Logistyka.Web.Models.Device;
using User = Lorvirix.Manufacture.Business.User;
using Employee = Lorvirix.Manufacture.Business.Employee;
using Modules = Logistyka.Web.Modules;
using ErpDevice = Hydra.Enova.Device;
using MachineState = Lorvirix.Manufacture.Business.MachineState;

namespace Tests.Web
{
    /// <summary>
    /// The started app on the database "web_config": a terminal "T1" for this address, a user with
    /// all rights who is a technician and a supervisor, a machine M1 on the work center WC1, the
    /// crash event AWARIA, ERP devices D1, D2 and a work order line in production.
    /// </summary>
    public sealed class ConfigApp : IDisposable
    {
        /// <summary>
        /// The running app. It is signed in once, at the end of the constructor, so every test's
        /// Get and Post run as the user admin.
        /// </summary>
        public WebApp App { get; }
        /// <summary>
        /// Machine M1, the only machine this fixture seeds; tests post its Id and WorkCenterId as
        /// form values.
        /// </summary>
        public Machine Machine { get; }
        /// <summary>
        /// The line of order ZP/1/2026 with PlanQty 2, for which the serial-number test creates
        /// numbers.
        /// </summary>
        public WorkOrderLine Line { get; }

        /// <summary>
        /// Seeds in dependency order: the config before the device that takes its Id, the work
        /// center before the machine and the event, the order before its line, and the employee
        /// before the user who signs in. An object whose constructor throws is never handed back,
        /// so its Dispose would never run; the catch stops the app itself before rethrowing.
        /// </summary>
        public ConfigApp()
        {
            // The ini text becomes the app's settings. Its MachineCrash section supplies the
            // reasons the crash test expects, and it makes Mechaniczna the category that also asks
            // for a failure reason (Łożysko or Pasek).
            App = new WebApp("web_config", 5202, "[General]\nAllowedModules = Settings;MachineCrash;Montage;Location\n" +
                "[MachineCrash]\nCrashReportEvent = AWARIA\nMachineCrashReasons = Elektryczna;Mechaniczna\n" +
                "MachineCrashFailureReasons = Łożysko;Pasek\nMachineCrashCategoryWithFailureReasons = Mechaniczna\nMachineCrashAllowDesc = true\n");
            try
            {
                // The flags are combined with |. Location, which General allows, is left out of
                // this terminal's own set.
                var config = new DeviceConfig("T1") { AllowedModules = Modules.Settings | Modules.MachineCrash | Modules.Montage };
                Assert.True(config.Save().Succeed);
                Assert.True(new Device("127.0.0.1") { ConfigId = config.Id }.Save().Succeed);
                var center = Saved(new WorkCenter { Shortcut = "WC1", Name = "Montaż", State = WorkCenterStates.Active });
                Machine = Saved(new Machine { Shortcut = "M1", Name = "Prasa", WorkCenterId = center.Id, State = MachineState.Enabled });
                Saved(new Event { Shortcut = "AWARIA", Name = "Awaria maszyny", WorkCenterId = center.Id });
                var order = Saved(new WorkOrder { Shortcut = "ZP/1/2026", WorkOrderState = WorkOrderState.InProgress, RequiredDate = DateTime.Today });
                Line = Saved(new WorkOrderLine { WorkOrderId = order.Id, PlanQty = 2, Um = "szt" });
                // Each device row gets a new Guid, and @p1 fills both Identyfikator and Nazwa, so
                // D1 and D2 serve as both identifier and name.
                foreach (var d in new[] { "D1", "D2" })
                    Sql("INSERT INTO Urzadzenia (Guid, Identyfikator, Nazwa, Aktywne) VALUES (@p0, @p1, @p1, 1)", Guid.NewGuid().ToString(), d);
                var employee = Saved(new Employee { Shortcut = "P1", LastName = "Kowalski", Technician = true, Supervisor = true, State = EmployeeState.Active });
                // Lets the user created on the next line exist without a password so that SignIn
                // can log it in. The flag is static, so it stays set for the rest of the process.
                global::Worm.Authentication.UserBase<User>.AllowEmptyPassword = true;
                // CreateUser links the login admin to the employee;
                // UserConfigurationIsCreatedEditedAndDeleted depends on that login.
                App.SignIn(App.CreateUser("admin", employee));
            }
            catch
            {
                // Stops the started app; the bare throw then rethrows the original exception with
                // its stack.
                App.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Saves the object and asserts success, putting the save result's text in the failure
        /// message. It returns the same object so the caller can read its new Id.
        /// </summary>
        public static T Saved<T>(T obj) where T : DbObject<T>, new()
        {
            var result = obj.Save();
            Assert.True(result.Succeed, result.ToString());
            return obj;
        }

        public static void Sql(string text, params object[] values)
        {
            // The using block disposes the connection even when the command throws.
            using (var connection = Factory.Provider.GetConnection())
            {
                connection.Open();
                // The command is created on the ADO.NET connection inside the wrapper that was
                // just opened.
                var command = connection.Connection.CreateCommand();
                command.CommandText = text;
                for (int i = 0; i < values.Length; i++)
                {
                    var p = command.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Value = values[i];
                    command.Parameters.Add(p);
                }
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // xUnit calls Dispose once, after the last test of the class, which stops the app.
            App.Dispose();
        }
    }

    /// <summary>
    /// All tests share one ConfigApp. Each one posts form fields the way a browser would and then
    /// checks the rows that result.
    /// </summary>
    [Collection("Worm")]
    public sealed class ConfigurationTests : IClassFixture<ConfigApp>
    {
        private readonly ConfigApp _fixture;
        private readonly WebApp _app;

        public ConfigurationTests(ConfigApp fixture)
        {
            _fixture = fixture;
            // Short alias for the fixture's app.
            _app = fixture.App;
        }

        /// <summary>
        /// Clears Worm's caches before the lookup, so it reflects what the app just wrote. It
        /// returns null when no config has the name, which is what the delete and validation tests
        /// assert.
        /// </summary>
        private static DeviceConfig Config(string name)
        {
            Factory.ClearCaches();
            return DbObject<DeviceConfig>.Get(c => c.Name == name);
        }

        [Fact]
        public void TerminalConfigurationIsCreatedEditedGivenDevicesAndDeleted()
        {
            Assert.Contains("T1", _app.Get("Configuration/Index"));
            Assert.Contains("Konfiguracja Hala", _app.Post("Configuration/Create", "name", "Hala"));
            var store = Store.Get("MG");
            // The check-box fields are posted true then false, the way MVC check boxes send a
            // hidden false after a checked box. The binder takes the first value, so
            // VirtualKeyboardOnly and Montage come out true, while Location, posted only false,
            // stays unset.
            var page = _app.Post("Configuration/Details", "name", "Hala", "printer1", "Zebra", "printer2", "", "menuInfo", "",
                "storeId", store.Id.ToString(), "wipStoreId", "", "defaultWorkCenterId", _fixture.Machine.WorkCenterId.ToString(),
                "workCenterIds", _fixture.Machine.WorkCenterId.ToString(), "defaultMachineId", _fixture.Machine.Id.ToString(),
                "libraAddress", "127.0.0.1", "virtualKeyboardOnly", "true", "virtualKeyboardOnly", "false", "startView", "/Machine/MachinesState",
                "Device[Montage].IsChoosed", "true", "Device[Montage].IsChoosed", "false", "Device[Location].IsChoosed", "false");
            Assert.Contains("Zebra", page);
            var hala = Config("Hala");
            // Compares the saved fields as one array, so a mismatch shows them all at once;
            // AllowedModules must be Montage alone.
            Assert.Equal(new object[] { "Zebra", store.Id, _fixture.Machine.Id, "127.0.0.1", true, Modules.Montage },
                new object[] { hala.Printer1, hala.StoreId, hala.DefaultMachineId, hala.LibraAddress, hala.VirtualKeyboardOnly, hala.AllowedModules });
            Assert.Equal(new[] { _fixture.Machine.WorkCenterId }, hala.WorkCentersIds);

            Assert.Contains("10.0.0.5", _app.Post("Configuration/AddDevice", "config", "Hala", "address", "10.0.0.5"));
            Assert.Equal(hala.Id, Device.Get("10.0.0.5").ConfigId);
            var edit = _app.Get("Configuration/EditDevice?Config=Hala&Address=10.0.0.5");
            Assert.Contains("Edycja urządzenia", edit);
            // "Powrót" and the hidden ReturnUrl that "Zapisz" redirects to lead to the device's configuration
            Assert.Contains("<a href=\"/Configuration?name=Hala\" class=\"prev\">Powrót</a>", edit);
            Assert.Contains("name=\"ReturnUrl\" value=\"/Configuration?name=Hala\"", edit);
            // Zapisz with ReturnUrl makes the app redirect. LastUri gives where the redirect
            // ended, and it is checked together with the page text.
            var saved = _app.Post("Configuration/EditDevice", "Config", "Hala", "Address", "10.0.0.5", "MachineId", _fixture.Machine.Id.ToString(),
                "ReturnUrl", "/Configuration?name=Hala", "submitBtn", "Zapisz");
            Assert.Equal(_fixture.Machine.Id, Device.Get("10.0.0.5").MachineId);
            Assert.Equal("/Configuration?name=Hala", _app.LastUri.PathAndQuery);
            Assert.Contains("Konfiguracja Hala", saved);

            // Delete is refused while a device is assigned, so the device is removed first. The
            // second Delete then succeeds, and its list no longer names Hala.
            Assert.Contains("Konfiguracja posiada przypisane urządzenia", _app.Get("Configuration/Delete?name=Hala"));
            Assert.DoesNotContain("10.0.0.5", _app.Get("Configuration/RemoveDevice?config=Hala&address=10.0.0.5"));
            Assert.Null(Device.Get("10.0.0.5"));
            Assert.DoesNotContain("Hala", _app.Get("Configuration/Delete?name=Hala"));
            Assert.Null(Config("Hala"));
        }

        [Fact]
        public void ConfigurationNameMustBeGivenWithoutADot()
        {
            Assert.Contains("Nazwa konfiguracji nie może być pusta", _app.Post("Configuration/Create", "name", " "));
            Assert.Contains("Nazwa konfiguracji nie może zawierać kropki", _app.Post("Configuration/Create", "name", "a.b"));
            Assert.Null(Config("a.b"));
        }

        [Fact]
        public void ThisTerminalIsBoundToTheChosenConfiguration()
        {
            _app.Post("Configuration/Create", "name", "Magazyn");
            Assert.Contains("Magazyn", _app.Get("Configuration/Choose"));
            _app.Post("Configuration/Choose", "config", "Magazyn");
            Assert.Equal(Config("Magazyn").Id, Device.Get("127.0.0.1").ConfigId);
            _app.Post("Configuration/Choose", "config", "T1");
            Assert.Equal(Config("T1").Id, Device.Get("127.0.0.1").ConfigId);
        }

        [Fact]
        public void UserConfigurationIsCreatedEditedAndDeleted()
        {
            // A user config can be created only for an existing login: nikt is refused, and admin,
            // made by the fixture, is accepted.
            Assert.Contains("Nie znaleziono użytkownika o loginie=nikt", _app.Post("Configuration/CreateUser", "name", "nikt"));
            Assert.Contains("Konfiguracja użytkownika admin", _app.Post("Configuration/CreateUser", "name", "admin"));
            // Location is posted true then false and is bound as true, so the user's
            // AllowedModules becomes Location alone.
            _app.Post("Configuration/DetailsUser", "name", "admin", "startView", "/Montage", "Device[Location].IsChoosed", "true", "Device[Location].IsChoosed", "false");
            Factory.ClearCaches();
            var config = DbObject<UserConfig>.Get(c => c.Name == "admin");
            Assert.Equal(new object[] { "/Montage", Modules.Location }, new object[] { config.StartView, config.AllowedModules });
            Assert.Contains("/Montage", _app.Get("Configuration/UserIndex?name=admin"));
            // Only the removed database row is checked, not the page that DeleteUser returns.
            _app.Get("Configuration/DeleteUser?name=admin");
            Factory.ClearCaches();
            Assert.Null(DbObject<UserConfig>.Get(c => c.Name == "admin"));
        }

        [Fact]
        public void ParameterPagesOpenAndTheirPostsWriteSettingsIni()
        {
            // Checks that each settings page renders and posts to its action, then that posted
            // values reach App_Data/Settings.ini and survive a restart.
            var page = _app.Get("Settings/Parameters");
            Assert.Contains("Czas automatycznego wylogowania w min", page);
            // The parameters page offers no link to Priroren, although IndexPartial below still
            // renders that page.
            Assert.DoesNotContain("page=Priroren", page);
            Assert.Contains("action=\"/Settings/MachineCrash\"", _app.Get("Settings/Parameters?page=MachineCrash"));
            // each page as the partial that the action gives: page, the action its form posts to
            var pages = new[] { "General", "General", "Enova", "Enova", "Prefix", "Prefix", "Document", "Document", "Issue", "Issue", "Rcp", "Rcp",
                "MachineCrash", "MachineCrash", "Location", "LocationSettings", "Valsaza", "Valsaza", "Package", "Packge", "Priroren", "Campaign",
                "Checkout", "Checkout", "DigitalPrint", "DigitalPrint", "Task", "Task" };
            // Steps by two: pages[i] is the page requested and pages[i + 1] the expected action.
            // For example, i = 14 requests Location and expects /Settings/LocationSettings.
            for (int i = 0; i < pages.Length; i += 2)
                Assert.Contains("action=\"/Settings/" + pages[i + 1] + "\"", _app.Get("Settings/IndexPartial?page=" + pages[i]));

            // UseGs1Codes is posted true then false and bound as true. The ini stores it as True,
            // which is how .NET formats a bool.
            var saved = _app.Post("Settings/General", "SessionTimeout", "45", "UseGs1Codes", "true", "UseGs1Codes", "false", "submitBtn", "Zapisz");
            Assert.Contains("Ustawienia witryny zostały zapisane.", saved);
            _app.Post("Settings/Prefix", "DevicePrefix", "URZ", "submitBtn", "Zapisz");
            // Reads the file from the app's folder, so the check is on what was written to disk
            // and not on in-memory settings.
            var ini = File.ReadAllText(Path.Combine(_app.Folder, "App_Data/Settings.ini"));
            Assert.Contains("SessionTimeout = 45", ini);
            Assert.Contains("UseGs1Codes = True", ini);
            Assert.Contains("DevicePrefix = URZ", ini);

            // After the restart the Prefix page shows URZ as its field value, which shows the
            // value was read back from the ini.
            _app.Restart();
            Assert.Contains("value=\"URZ\"", _app.Get("Settings/Parameters?page=Prefix"));
        }

        [Fact]
        public void DocumentDefinitionsAndStoresOfOperationsAreSaved()
        {
            Assert.Contains("Wydanie do zamówienia", _app.Get("Settings/Documents"));
            _app.Post("Settings/Documents", "itodd", DocumentDef.Get("WZ").Id.ToString(), "ssst", Store.Get("PR").Id.ToString(), "cisfd", "Magazyn");
            Factory.ClearCaches();
            Assert.Equal("WZ", Settings.IssueToOrderDocumentDef.Shortcut);
            Assert.Equal("PR", Settings.ScrapStore.Shortcut);
            Assert.Equal("Magazyn", Settings.PrirorenInputStoreFDef);
        }

        [Fact]
        public void LocationIsCreatedEditedAndDeleted()
        {
            Assert.Contains("name=\"shortcut\"", _app.Get("Settings/LocationCreate"));
            var mg = Store.Get("MG").Id.ToString();
            // locationId 0 posts a new location. The later post with its real Id changes the same
            // row, so R1 becomes R2.
            var list = _app.Post("Settings/LocationDetails", "locationId", "0", "shortcut", "R1", "storeId", mg, "stockType", "Fifo",
                "type", "Machine", "machineId", _fixture.Machine.Id.ToString(), "isDisabled", "false");
            Assert.Contains("R1", list);
            var location = Location.Get("R1");
            // For a location of type Machine, EntityId holds the machine's Id.
            Assert.Equal(_fixture.Machine.Id, location.EntityId);
            Assert.Contains("value=\"R1\"", _app.Get("Settings/LocationDetails?locationId=" + location.Id));
            // isDisabled is posted true then false and bound as true, which the next line reads as
            // R2's IsDisabled.
            _app.Post("Settings/LocationDetails", "locationId", location.Id.ToString(), "shortcut", "R2", "storeId", mg, "stockType", "Lifo",
                "type", "Store", "machineId", "", "isDisabled", "true", "isDisabled", "false");
            Assert.True(Location.Get("R2").IsDisabled);
            // LocationDelete returns the list without R2, and the row itself is gone as well.
            Assert.DoesNotContain("R2", _app.Get("Settings/LocationDelete?locationId=" + location.Id));
            Assert.Null(Location.Get("R2"));
        }

        [Fact]
        public void MachineCrashIsReportedAcceptedFinishedAndConfirmed()
        {
            var m = _fixture.Machine.Id.ToString();
            // Step 1 with an unknown machine Id (999999) is refused before any reason is asked
            // for.
            Assert.Contains("Błędna maszyna", _app.Post("Machine/CrashReport", "currentStep", "1", "machineId", "999999", "scanedCode", "X"));
            Assert.Contains("Wybierz z listy powód awarii", _app.Get("Machine/Machines?machineId=" + m));
            // Step 2 without a reason is refused.
            Assert.Contains("Nie wybrano przyczyny awarii", _app.Post("Machine/CrashReport", "currentStep", "2", "machineId", m));
            Assert.Contains("Mechaniczna", _app.Get("Machine/CrashReasons?machineId=" + m));
            Assert.Contains("Zapisz lub cofnij", _app.Get("Machine/CrashReasons?machineId=" + m + "&reason=Mechaniczna"));
            // Step 3 with Mechaniczna and Zapisz records the crash. Reporting the same machine
            // again at step 1 is then refused.
            _app.Post("Machine/CrashReport", "currentStep", "3", "machineId", m, "reason", "Mechaniczna", "submit", "Zapisz");
            Assert.Contains("Zarejestrowane", _app.Get("Machine/MachinesState"));
            Assert.Contains("Już zgłoszone", _app.Post("Machine/CrashReport", "currentStep", "1", "machineId", m));

            // the states tell the steps apart by their times in seconds
            System.Threading.Thread.Sleep(1100);
            // Opening MachinesState for the machine after the pause shows the crash as Przyjęte;
            // the next opening, after another pause, asks for the failure reason.
            Assert.Contains("Przyjęte", _app.Get("Machine/MachinesState?machineId=" + m));
            System.Threading.Thread.Sleep(1100);
            // a mechanical crash asks for its failure reason first, then for the description of the repair
            Assert.Contains("Łożysko", _app.Get("Machine/MachinesState?machineId=" + m));
            Assert.Contains("Opis naprawy", _app.Get("Machine/MachinesState?machineId=" + m + "&failureReason=Łożysko"));
            // Single also asserts that M1 has exactly one labor event, the crash just reported.
            int? machineId = _fixture.Machine.Id;
            var crash = DbObject<LaborEvent>.Where(e => e.MachineId == machineId).Load().Single();
            // Posting the repair description leaves the crash Niepotwierdzone on the returned
            // page, while the machine then shows as Działa.
            Assert.Contains("Niepotwierdzone", _app.Post("Machine/CrashDesc", "eventId", crash.Id.ToString(), "desc", "Wymiana łożyska"));
            Assert.Contains("Działa", _app.Get("Machine/MachinesState?machineId=" + m));
            // LastEvents names both the crash reason and the failure reason that were chosen.
            var events = _app.Get("Machine/LastEvents?machineId=" + m);
            Assert.Contains("Mechaniczna", events);
            Assert.Contains("Łożysko", events);
        }

        [Fact]
        public void ComponentIsAssembledIntoADeviceAndRemoved()
        {
            var d1 = ErpDevice.Get("D1");
            var d2 = ErpDevice.Get("D2");
            // 999999 is an Id that no seeded device has.
            Assert.Contains("Błędny kod urządzenia", _app.Post("Montage/Index", "id", "999999"));
            Assert.Contains("Błędny kod komponentu", _app.Post("Montage/Index", "id", d1.Id.ToString(), "componentId", "999999"));
            Assert.Contains("Komponent jest urządzeniem lub elementem nadrzędnym",
                _app.Post("Montage/Index", "id", d1.Id.ToString(), "componentId", d1.Id.ToString()));
            Assert.Contains("D2", _app.Post("Montage/Index", "id", d1.Id.ToString(), "componentId", d2.Id.ToString()));
            // DeviceComponent.Get takes the device Id first and the component Id second.
            var link = DeviceComponent.Get(d1.Id, d2.Id);
            Assert.NotNull(link);
            Assert.False(ErpDevice.Get("D2").IsActive);
            Assert.Contains("Komponent jest już przypisany do urządzenia D1",
                _app.Post("Montage/Index", "id", d1.Id.ToString(), "componentId", d2.Id.ToString()));
            // Delete takes the link's own Id, not the device Ids.
            _app.Post("Montage/Delete", "id", link.Id.ToString());
            Assert.Null(DeviceComponent.Get(d1.Id, d2.Id));
            Assert.True(ErpDevice.Get("D2").IsActive);
        }

        [Fact]
        public void SerialNumbersAreCreatedForALineAndChanged()
        {
            var wol = _fixture.Line.Id.ToString();
            Assert.Contains("ZP/1/2026", _app.Get("Serial/Index"));
            Assert.Contains("Odczytaj MAC", _app.Get("Serial/Create?wolId=" + wol));
            Assert.Contains("Nie odczytano numeru MAC", _app.Post("Serial/Create", "WolId", wol, "CurrentStep", "1", "submit", "Dalej"));
            // Holds the numbers read so far as the form posts them: MAC-01 in Numbers[1], IMC-01
            // in Numbers[2], and 3 and 4 empty. Each post below appends its own step and action.
            var step = new[] { "WolId", wol, "Numbers[1]", "MAC-01", "Numbers[2]", "IMC-01", "Numbers[3]", "", "Numbers[4]", "" };
            // Dalej at step 3 with Numbers[3] empty is refused; scanning BASE-01 instead is
            // accepted, and the page asks for the next code.
            Assert.Contains("BASE jest obowiązkowy", _app.Post("Serial/Create", step.Concat(new[] { "CurrentStep", "3", "submit", "Dalej" }).ToArray()));
            Assert.Contains("Odczytaj SBC lub zapisz", _app.Post("Serial/Create", step.Concat(new[] { "CurrentStep", "3", "scanedCode", "BASE-01" }).ToArray()));
            // Zapisz at step 4 saves MAC-01 with IMC-01 and BASE-01 as its children; Numbers[4] is
            // not posted.
            var created = _app.Post("Serial/Create", "WolId", wol, "CurrentStep", "4", "Numbers[1]", "MAC-01", "Numbers[2]", "IMC-01", "Numbers[3]", "BASE-01", "submit", "Zapisz");
            Assert.Contains("MAC-01", created);
            var mac = Serial.Where(s => s.Number == "MAC-01").Load().Single();
            // The children are sorted before the comparison, so the order they load in does not
            // matter.
            Assert.Equal(new[] { "BASE-01", "IMC-01" }, mac.Children.Select(c => c.Number).OrderBy(n => n));
            // Scanning a MAC that is already saved is refused at step 1.
            Assert.Contains("Ten MAC juz był czytany", _app.Post("Serial/Create", "WolId", wol, "CurrentStep", "1", "scanedCode", "MAC-01"));

            // Change finds the MAC from the scan: the unknown XX is refused, and MAC-01 shows its
            // current children.
            Assert.Contains("Numer MAC=XX nie jest przypisany do zlecenia", _app.Post("Serial/Change", "CurrentStep", "1", "scanedCode", "XX"));
            Assert.Contains("IMC-01", _app.Post("Serial/Change", "CurrentStep", "1", "scanedCode", "MAC-01"));
            // Posting IMC-02 in Numbers[2] replaces IMC-01 among MAC-01's children, while BASE-01
            // stays.
            _app.Post("Serial/Change", "CurrentStep", "4", "Mac", "MAC-01", "Numbers[2]", "IMC-02", "Numbers[3]", "BASE-01", "submit", "Zapisz");
            mac = Serial.Where(s => s.Number == "MAC-01").Load().Single();
            Assert.Equal(new[] { "BASE-01", "IMC-02" }, mac.Children.Select(c => c.Number).OrderBy(n => n));
        }
    }
}
