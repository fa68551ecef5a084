/*
 * Holds every application option as a property of one lazily created Settings object backed by the
 * static CommentTextSettings store. Each editable instance property reads its value from Storage
 * under a dotted key, with its own inline default. Its setter writes the value back together with
 * the property's display name. Store, document-definition and relation choices go through
 * Worm.Settings.Setting instead, and fall back to an All().Get() query when nothing is stored.
 * Parsed flag values for modules, RCP mode and the employee filter feature are cached in fields,
 * and the string setters reset the first two. Save can rewrite every settable Display-tagged
 * property whose group is empty or returned by AllowedGroups, then persists Storage, returning
 * errors in a Result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System.Web;
using RazorEngine;
using System.Transactions;
using System.Security.AccessControl;
using Worm.Core;
using Logistyka.Web.Extensions;
using Logistyka.Web.Models;
using Worm;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Hydra.Enova;
using Lorvirix.Priroren;
using Worm.Provider;
using Worm.Scripting;
using Worm.Settings;
using Worm.Features;
using Worm.Ui.Core;

namespace Logistyka.Web
{
    /// <summary>
    /// Instance properties carry Display attributes and are the only ones Save can rewrite. Static
    /// properties are either derived from instance values through Instance, backed by
    /// Worm.Settings.Setting, or plain read-only keys. Save reflects over public instance
    /// properties only, so it never writes any of those static ones.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Single store shared by every member of the class, static and instance alike. Each read
        /// in this class passes its own default as the second argument, so the defaults live at the
        /// call sites. Values set through the setters are persisted only when Storage.Save runs,
        /// which Save does.
        /// </summary>
        public static readonly CommentTextSettings Storage;
        /// <summary>
        /// Created on the first read of Instance and kept for the life of the process. Static
        /// members that need instance values reach them through this object.
        /// </summary>
        private static Settings _instance;
        /// <summary>
        /// Cache of the parsed AllModules text, where null means "not parsed yet". The AllModules
        /// setter clears it, so the next read of AllowedModules parses the new text. A parse that
        /// throws leaves it null, so the next read tries again.
        /// </summary>
        private static Modules? _allowedModules;
        /// <summary>
        /// Per-instance cache of the parsed RcpModeSett text. RcpModeSett's setter sets it back to
        /// null, so RcpMode re-parses on its next read.
        /// </summary>
        private RcpMode? _rcpMode;
        /// <summary>
        /// Filled by the first read of EmployeeFilterFeature. Because that getter uses ??, a null
        /// lookup result is not kept and is looked up again on the next read.
        /// </summary>
        private FeatureDef _employeeFilterFeature;
        
        public static string AppDataFolder { get; set; }

        /// <summary>
        /// Returns the same enum member on every read; no stored key backs it, so it cannot be
        /// changed through Storage or Save.
        /// </summary>
        public static Mode Mode
        {
            get { return Mode.Enova; }
        }

        /// <summary>
        /// Runs before any static or instance member of the class is touched, so Storage is never
        /// null when a property getter or setter uses it.
        /// </summary>
        static Settings()
        {
            Storage = new CommentTextSettings();
        }

        public static Settings Instance
        {
            get
            {
                    return _instance ?? (_instance = new Settings());

            }
        }

        /// <summary>
        /// Builds a new provider object on every read, switching on the instance's ProviderType.
        /// For MsSql, a non-empty SqlConnection string takes priority over the separate server,
        /// database, user and password fields. MySql always uses the separate fields. Any other
        /// provider type falls through to null, which callers have to handle. Example: MsSql with
        /// SqlConnection unset and SqlServer and SqlDatabase filled builds the provider from those
        /// fields, passing SqlUser and SqlPassword as stored, null included.
        /// </summary>
        public static DbProvider DbProvider
        {
            get
            {
                switch (Instance.ProviderType)
                {
                    case ProviderType.MsSql:
                        // A complete connection string, when one is stored, wins outright; for
                        // MsSql the four separate fields are then ignored.
                        if (!string.IsNullOrEmpty(SqlConnection))
                        {
                            return new MsSqlProvider(SqlConnection);
                        }
                        return new MsSqlProvider(Instance.SqlServer, Instance.SqlDatabase, Instance.SqlUser,
                                                 Instance.SqlPassword);
                    // MySql never consults SqlConnection, even when it is stored.
                    case ProviderType.MySql:
                        return new MySqlProvider(Instance.SqlServer, Instance.SqlDatabase, Instance.SqlUser,
                                                 Instance.SqlPassword);
                }
                return null;
            }
        }

        /// <summary>
        /// Read with MsSql as the default, so an unconfigured installation makes DbProvider build
        /// an MsSql provider from whatever connection fields are present.
        /// </summary>
        [Display(Name = "Typ serwera bazy danych MsSql/MySql")]
        public ProviderType ProviderType
        {
            get { return Storage.GetValue("Database.ProviderType", ProviderType.MsSql); }
            // Pattern shared by every editable property below: the setter writes under exactly the
            // key its getter reads, and passes the display name from GetDisplayName(nameof(...))
            // as the third argument. The key prefix before the dot is independent of the Display
            // GroupName, which is what Save uses to decide whether to rewrite a property.
            set { Storage.SetValue("Database.ProviderType", value, this.GetDisplayName(nameof(ProviderType))); }
        }

        /// <summary>
        /// ConvertEmptyStringToNull = false makes ASP.NET MVC model binding keep an empty form
        /// field as an empty string instead of null. Clearing such a field therefore stores empty
        /// text rather than dropping back to the null default.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Adres/nazwa serwera")]
        public string SqlServer
        {
            get { return Storage.GetValue<string>("Database.SqlServer", null); }
            set { Storage.SetValue("Database.SqlServer", value, this.GetDisplayName(nameof(SqlServer))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Nazwa bazy danych")]
        public string SqlDatabase
        {
            get { return Storage.GetValue<string>("Database.SqlDatabase", null); }
            set { Storage.SetValue("Database.SqlDatabase", value, this.GetDisplayName(nameof(SqlDatabase))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Login użytkownika Sql - puste w przypadku logowania zintegrowanego")]
        public string SqlUser
        {
            get { return Storage.GetValue<string>("Database.SqlUser", null); }
            set { Storage.SetValue("Database.SqlUser", value, this.GetDisplayName(nameof(SqlUser))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Hasło użytkownika Sql - puste w przypadku logowania zintegrowanego")]
        public string SqlPassword
        {
            get { return Storage.GetValue<string>("Database.SqlPassword", null); }
            set { Storage.SetValue("Database.SqlPassword", value, this.GetDisplayName(nameof(SqlPassword))); }
        }

        /// <summary>
        /// Read-only: it has no setter and no Display attribute, and it is static, so Save never
        /// writes it. A value exists only if Storage already holds one. DbProvider checks it first
        /// for MsSql.
        /// </summary>
        public static string SqlConnection
        {
            get { return Storage.GetValue<string>("Database.SqlConnection", null); }
        }

        /// <summary>
        /// Always false; AllowedGroups tests it, so the group literal yielded first there is always
        /// included.
        /// </summary>
        public static bool IsForte => false;

        [Display(Name = "Wyświetlaj zegar zmiany")]
        public bool ShowShiftClock
        {
            get { return Storage.GetValue("General.ShowShiftClock", false); }
            set { Storage.SetValue("General.ShowShiftClock", value, this.GetDisplayName(nameof(ShowShiftClock))); }
        }

        /// <summary>
        /// Default is two days expressed in minutes: new TimeSpan(2, 0, 0, 0).TotalMinutes = 2880.
        /// A stored 0 is treated like an unset value and also yields 2880, so saving 0 cannot
        /// produce a zero timeout. Negative values are returned unchanged. When Save rewrites this
        /// property it persists the returned 2880 in place of a stored 0.
        /// </summary>
        [Display(Name = "Czas automatycznego wylogowania w min")]
        [DisplayFormat(DataFormatString = "N0")]
        public int SessionTimeout
        {
            get
            {
                var dv = (int)new TimeSpan(2, 0, 0, 0).TotalMinutes;
                var v = Storage.GetValue("General.SessionTimeout", dv);
                return v == 0 ? dv : v;
            }
            set { Storage.SetValue("General.SessionTimeout", value, this.GetDisplayName(nameof(SessionTimeout))); }
        }

        [Display(Name = "Dostępne moduły ustawiane per user")]
        public bool UseModulesPerUser
        {
            get { return Storage.GetValue("General.UseModulesPerUser", false); }
            set { Storage.SetValue("General.UseModulesPerUser", value, this.GetDisplayName(nameof(UseModulesPerUser))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Klucz licencji")]
        public string LicenceKey
        {
            get { return Storage.GetValue("General.LicenceKey", string.Empty); }
            set { Storage.SetValue("General.LicenceKey", value, this.GetDisplayName(nameof(LicenceKey))); }
        }

        /// <summary>
        /// One of the few boolean options whose read default is true, so it stays on until false is
        /// explicitly saved.
        /// </summary>
        [Display(Name = "GS1 - pobieraj kod partii z identyfikatorów zastosowań")]
        public bool UseGs1Codes
        {
            get { return Storage.GetValue("General.UseGs1Codes", true); }
            set { Storage.SetValue("General.UseGs1Codes", value, this.GetDisplayName(nameof(UseGs1Codes))); }
        }

        [Display(Name = "Zainstaluj moduły przy starcie aplikacji")]
        public bool InstallModules
        {
            get { return Storage.GetValue("General.InstallModules", false); }
            set { Storage.SetValue("General.InstallModules", value, this.GetDisplayName(nameof(InstallModules))); }
        }
        
        [Display(Name = "Inicjuj zdarzenia obiektów biznesowych")]
        public bool InitObjectEvents
        {
            get { return Storage.GetValue("General.InitObjectEvents", false); }
            set { Storage.SetValue("General.InitObjectEvents", value, this.GetDisplayName(nameof(InitObjectEvents))); }
        }

        [Display(Name = "Używaj konfiguracji urządzeń")]
        public bool UseDeviceConfigurations
        {
            get { return Storage.GetValue("General.UseDeviceConfigurations", false); }
            set { Storage.SetValue("General.UseDeviceConfigurations", value, this.GetDisplayName(nameof(UseDeviceConfigurations))); }
        }

        [Display(Name = "Metoda logowania Predefinied/User/Employee")]
        public AuthenticationMode AuthenticationMode
        {
            // Read with Predefined as the default; UseUserAuthentication and
            // UseEmployeeAuthentication compare against this value.
            get { return Storage.GetValue("General.AuthenticationMode", AuthenticationMode.Predefined); }
            set { Storage.SetValue("General.AuthenticationMode", value, this.GetDisplayName(nameof(AuthenticationMode))); }
        }

        [Display(Name = "Metaoda logowania Pracownika",
            Description =
                "Używane w przypadku logowania: Employee, domyślna IdWithPrefix, możliwość użycia wielu\r\n" +
                    "1. IdWithPrefix- standardowo prefiks pracownika (domyślnie EM) + Id pracownika z bazy\r\n" +
                    "2. Keycard1- wyszukiwanie po polu Keycard1 z kartoteki pracownika produkcji\r\n" +
                    "3. Keycard2- wyszukiwanie po polu Keycard2 z kartoteki pracownika produkcji")]
        public EmployeeAuthentication EmployeeAuthenticationMode
        {
            // Unlike the other enum options, this one is stored as text and run through ParseEnum,
            // so several names can be combined with ';' or ','. The default text is
            // "IdWithPrefix". ParseEnum turns null or empty text into the zero value of the enum,
            // and throws if a name is not a member.
            get
            {
                return
                    ParseEnum<EmployeeAuthentication>(Storage.GetValue("General.EmployeeAuthenticationMode",
                                                                       "IdWithPrefix"));
            }
            set
            {
                // Stores value.ToString(); the parser accepts comma-separated names, so a
                // combination written out that way reads back as the same flags. The stored
                // comment text is the display name followed by the Description on a new line, so
                // the Description is kept next to the value.
                Storage.SetValue("General.EmployeeAuthenticationMode", value.ToString(),
                                 this.GetDisplayName(nameof(EmployeeAuthenticationMode)) + "\r\n" +
                                 this.GetDisplayDescription(nameof(EmployeeAuthenticationMode)));
            }
        }

        /// <summary>
        /// True when either keycard flag is present, whatever else is set alongside it. Example:
        /// stored "IdWithPrefix;Keycard2" parses to both flags, and this returns true because
        /// Keycard2 is among them.
        /// </summary>
        public bool AllowEmployeeByIdentyficator
        {
            get
            {
                return Instance.EmployeeAuthenticationMode.HasFlag(EmployeeAuthentication.Keycard1) ||
                       Instance.EmployeeAuthenticationMode.HasFlag(EmployeeAuthentication.Keycard2);
            }
        }

        /// <summary>
        /// Exact equality with the single stored mode, so at most one of UseUserAuthentication and
        /// UseEmployeeAuthentication is true. The Predefined default makes both false.
        /// </summary>
        public static bool UseUserAuthentication
        {
            get { return Instance.AuthenticationMode == AuthenticationMode.User; }
        }

        public static bool UseEmployeeAuthentication
        {
            get { return Instance.AuthenticationMode == AuthenticationMode.Employee; }
        }

        /// <summary>
        /// GroupName ties this property and the ones that follow it with the same group to the
        /// literal that AllowedGroups always yields first, so Save always rewrites them.
        /// </summary>
        [Display(Name = "Loguj operatora",GroupName = "Enova")]
        public bool UseEnovaOperator
        {
            get { return Storage.GetValue("Enova.UseEnovaOperator", true); }
            set { Storage.SetValue("Enova.UseEnovaOperator", value, this.GetDisplayName(nameof(UseEnovaOperator))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Nazwa firmy",GroupName = "Enova")]
        public string CompanyName
        {
            get { return Storage.GetValue<string>("Enova.Company", null); }
            set { Storage.SetValue("Enova.Company", value, this.GetDisplayName(nameof(CompanyName))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Ścieżka instalacji Enova", GroupName = "Enova")]
        public string DllPath
        {
            get { return Storage.GetValue<string>("Enova.DllPath", null); }
            set { Storage.SetValue("Enova.DllPath", value, this.GetDisplayName(nameof(DllPath))); }
        }

        [Display(Name = "Ładuj biblioteki rozszerzeń Enova", GroupName = "Enova")]
        public bool LoadExt
        {
            get { return Storage.GetValue("Enova.LoadExt", false); }
            set { Storage.SetValue("Enova.LoadExt", value, this.GetDisplayName(nameof(LoadExt))); }
        }
        
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Numer licencji Enova", GroupName = "Enova")]
        public string LicenceNumber
        {
            get { return Storage.GetValue<string>("Enova.LicenceNumber", null); }
            set { Storage.SetValue("Enova.LicenceNumber", value, this.GetDisplayName(nameof(LicenceNumber))); }
        }

        [Display(Name = "Pokazuj niezatwierdzone dostawy - dokumnent przychodowy w buforze",GroupName = "Enova")]
        public bool AllowNotAcceptedLot
        {
            get { return Storage.GetValue("Enova.AllowNotAcceptedLot", false); }
            set { Storage.SetValue("Enova.AllowNotAcceptedLot", value, this.GetDisplayName(nameof(AllowNotAcceptedLot))); }
        }
        
        /// <summary>
        /// Resolves the fixed production user from ManufactureUserLogin and
        /// ManufactureUserPassword. The checks run in order: login present, password present, user
        /// found by login, password matches. The first failing check adds exactly one error to
        /// result and stops. On any failure the method returns a new, empty User rather than null,
        /// so callers must inspect result instead of testing the return for null. Example: a login
        /// that is set with an empty password adds only the missing-password error, and no lookup
        /// happens.
        /// </summary>
        public static User ManufactureUser(Result result)
        {
            string userName = Instance.ManufactureUserLogin;
            string password = Instance.ManufactureUserPassword;
            if (!string.IsNullOrEmpty(userName))
            {
                if (!string.IsNullOrEmpty(password))
                {
                    // The lookup by login runs only once both values are known to be non-empty; a
                    // null from User.Get selects the not-found error.
                    User u = User.Get(userName);
                    if (u != null)
                    {
                        if (u.IsPasswordMatch(password))
                        {
                            return u;
                        }
                        result.AddError("Błędne hasło użytkownika Produkcji o loginie:'" + userName +
                                        "' (Settings.ini => ManufactureUserPassword)");
                    }
                    else
                    {
                        result.AddError("Nie znaleziono użytkownika Produkcji o loginie:'" + userName +
                                        "' (Settings.ini => ManufactureUserLogin)");
                    }
                }
                else
                {
                    result.AddError("Niewypełnione hasło użytkownika Produkcji (Settings.ini => ManufactureUserPassword)");
                }
            }
            else
            {
                result.AddError("Niewypełniony login użytkownika Produkcji (Settings.ini => ManufactureUserLogin)");
            }
            // Reached only after one error has been added; the empty User keeps the return value
            // non-null.
            return new User();
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Login użytkownika UP - używane w przypdaku logowania: Predefinied, Employee ")]
        public string ManufactureUserLogin
        {
            get { return Storage.GetValue<string>("General.ManufactureUserLogin", null); }
            set { Storage.SetValue("General.ManufactureUserLogin", value, this.GetDisplayName(nameof(ManufactureUserLogin))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Hasło użytkownika UP - używane w przypdaku logowania: Predefinied, Employee ")]
        public string ManufactureUserPassword
        {
            get { return Storage.GetValue<string>("General.ManufactureUserPassword", null); }
            set { Storage.SetValue("General.ManufactureUserPassword", value, this.GetDisplayName(nameof(ManufactureUserPassword))); }
        }

        [Display(Name = "Dostęne moduły")]
        public string AllModules
        {
            // Raw licensed-module text, kept under the key General.AllowedModules rather than a
            // key matching the property name. It is parsed by AllowedModules through ParseEnum.
            get { return Storage.GetValue<string>("General.AllowedModules", null); }
            set
            {
                Storage.SetValue("General.AllowedModules", value, this.GetDisplayName(nameof(AllModules)));
                // Clearing the static cache lets AllowedModules, IsAllowedModule and AllowedGroups
                // reflect the new text on their next read. Without this, the previously parsed
                // flags would stay in effect for the life of the process.
                _allowedModules = null;
            }
        }

        public static Modules AllowedModules
        {
            // Parses AllModules once with ParseEnum, which accepts ';' or ',' between names. Null
            // or empty text gives default(Modules), meaning no flags are set. Example:
            // "Issue;SubIssue;" becomes "Issue,SubIssue" and parses to Issue|SubIssue. An unknown
            // name makes Enum.Parse throw on this read and on every later one, since nothing is
            // cached after a throw.
            get { return _allowedModules ?? (_allowedModules = ParseEnum<Modules>(Instance.AllModules)).Value; }
        }

        public static bool IsAllowedModule(Modules module)
        {
            // Bitmask test that needs every bit of module to be present in AllowedModules.
            // Example: with Issue|SubIssue licensed, IsAllowedModule(Issue) is true, while a value
            // combining Issue with any unlicensed flag is false. A zero argument always passes,
            // since anything & 0 == 0.
            return (AllowedModules & module) == module;
        }

        public static string UserHostAddress
        {
            // Outside an HTTP request HttpContext.Current is null, and the fixed text "Test" is
            // returned instead of a client address.
            get { return HttpContext.Current?.Request.UserHostAddress ?? "Test";}
        }

        /// <summary>
        /// Document-definition and store choices like this one live in Worm.Settings.Setting rather
        /// than Storage. They are static and carry no Display attribute, so Save never writes them;
        /// the setter writes straight to that store. When Setting.Get returns an entry, the getter
        /// casts its Value to DocumentDef. Otherwise it returns whatever DocumentDef.All().Get()
        /// yields.
        /// </summary>
        public static DocumentDef IssueToOrderDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.IssueToOrder.DocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.IssueToOrder.DocumentDef", value); }
        }

        public static DocumentDef RezToOrderDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.RezToOrder.DocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.RezToOrder.DocumentDef", value); }
        }

        public static DocumentDef InternalIssueToOrderDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.InternalIssueToOrder.DocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.InternalIssueToOrder.DocumentDef", value); }
        }

        public static DocumentDef MMToOrderDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.MMToOrder.DocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.MMToOrder.DocumentDef", value); }
        }

        public static DocumentDef LocationInPlusDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.LocationInPlus.DocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.LocationInPlus.DocumentDef", value); }
        }

        /// <summary>
        /// A plain static auto-property with no key behind it: it starts as null and keeps its
        /// value only while the process runs.
        /// </summary>
        public static DocumentDef LocationInPlusDocumentSeriesDef { get; set; }

        public static DocumentDef LocationInMinusDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.LocationInMinus.DocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.LocationInMinus.DocumentDef", value); }
        }

        public static DocumentDef LocationInMinusDocumentSeriesDef { get; set; }

        /// <summary>
        /// Same Setting-backed pattern as the document definitions, but for a Store. The fallback
        /// is DbObject&lt;Store&gt;.All().Get(), and the stored Value is cast to Store.
        /// </summary>
        public static Store DefaultLocationStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Others.Location.DefaultStore");
                if(setting != null) 
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Others.Location.DefaultStore", value); }
        }

        public static DocumentDef EndLotOutDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Labor.EndLotOutDocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Labor.EndLotOutDocumentDef", value); }
        }

        public static DocumentDef EndLotInDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Labor.EndLotInDocumentDef");
                if(setting != null) 
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Labor.EndLotInDocumentDef", value); }
        }

        /// <summary>
        /// Setting-backed store with the same get-or-fallback rule as DefaultLocationStore, under
        /// its own key.
        /// </summary>
        public static Store ScrapStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Others.Labor.ScrapStore");
                if(setting != null) 
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Others.Labor.ScrapStore", value); }
        }


        public static string NullPrefix
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Fixed literal, not configurable and never written by Save.
        /// </summary>
        public static string EmptyPrefix
        {
            get { return "EMPTY"; }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Znak otwierający odczyt")]
        public string StreamOpener
        {
            // The Prefix.* keys that follow all read null when nothing is stored. Most have no
            // GroupName, so Save always rewrites them and turns a null into an empty string.
            get { return Storage.GetValue<string>("Prefix.StreamOpener", null); }
            set { Storage.SetValue("Prefix.StreamOpener", value, this.GetDisplayName(nameof(StreamOpener))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Znak zamykający odczyt")]
        public string StreamCloser
        {
            get { return Storage.GetValue<string>("Prefix.StreamCloser", null); }
            set { Storage.SetValue("Prefix.StreamCloser", value, this.GetDisplayName(nameof(StreamCloser))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Użytkownik produkcji")]
        public string UserPrefix
        {
            get { return Storage.GetValue<string>("Prefix.UserPrefix", null); }
            set { Storage.SetValue("Prefix.UserPrefix", value, this.GetDisplayName(nameof(UserPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Kod PIN")]
        public string PinPrefix
        {
            get { return Storage.GetValue<string>("Prefix.PinPrefix", null); }
            set { Storage.SetValue("Prefix.PinPrefix", value, this.GetDisplayName(nameof(PinPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Zlecenie produkcyjne")]
        public string WorkOrderPrefix
        {
            get { return Storage.GetValue<string>("Prefix.WorkOrderPrefix", null); }
            set { Storage.SetValue("Prefix.WorkOrderPrefix", value, this.GetDisplayName(nameof(WorkOrderPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Pozycja zlecenia produkcyjnego")]
        public string WorkOrderLinePrefix
        {
            get { return Storage.GetValue<string>("Prefix.WorkOrderLinePrefix", null); }
            set { Storage.SetValue("Prefix.WorkOrderLinePrefix", value, this.GetDisplayName(nameof(WorkOrderLinePrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Rozliczenie zlecenia produkcyjnego")]
        public string WorkOrderIssuePrefix
        {
            get { return Storage.GetValue<string>("Prefix.WorkOrderIssuePrefix", null); }
            set { Storage.SetValue("Prefix.WorkOrderIssuePrefix", value, this.GetDisplayName(nameof(WorkOrderIssuePrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Zamówienie odbiorcy")]
        public string SalesOrderPrefix
        {
            get { return Storage.GetValue<string>("Prefix.SalesOrderPrefix", null); }
            set { Storage.SetValue("Prefix.SalesOrderPrefix", value, this.GetDisplayName(nameof(SalesOrderPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Zamówienie odstawcy")]
        public string PurchaseOrderPrefix
        {
            get { return Storage.GetValue<string>("Prefix.PurchaseOrderPrefix", null); }
            set { Storage.SetValue("Prefix.PurchaseOrderPrefix", value, this.GetDisplayName(nameof(PurchaseOrderPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Dokument zapotrzebowania")]
        public string WorkOrderPurchasePrefix
        {
            get { return Storage.GetValue<string>("Prefix.WorkOrderPurchasePrefix", null); }
            set
            {
                Storage.SetValue("Prefix.WorkOrderPurchasePrefix", value,
                                 this.GetDisplayName(nameof(WorkOrderPurchasePrefix)));
            }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Pracownik produkcyjny")]
        public string EmployeePrefix
        {
            get { return Storage.GetValue<string>("Prefix.EmployeePrefix", null); }
            set { Storage.SetValue("Prefix.EmployeePrefix", value, this.GetDisplayName(nameof(EmployeePrefix))); }
        }


        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Hasło użytkownika")]
        public string UserPasswordPrefix
        {
            get { return Storage.GetValue<string>("Prefix.UserPasswordPrefix", null); }
            set { Storage.SetValue("Prefix.UserPasswordPrefix", value, this.GetDisplayName(nameof(UserPasswordPrefix))); }
        }

        /// <summary>
        /// Static read-only keys without a dotted prefix or a Display attribute. Save never writes
        /// them, so they keep whatever Storage already holds, with false passed as the read
        /// default.
        /// </summary>
        public static bool AllowLoginOnUS
        {
            get { return Storage.GetValue("AllowLoginOnUS", false); }
        }

        public static bool USLoginWithPin
        {
            get { return Storage.GetValue("USLoginWithPin", false); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Zmiana")]
        public string EmployeeShiftPrefix
        {
            get { return Storage.GetValue<string>("Prefix.EmployeeShiftPrefix", null); }
            set { Storage.SetValue("Prefix.EmployeeShiftPrefix", value, this.GetDisplayName(nameof(EmployeeShiftPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Proces technologiczny")]
        public string ProcessPrefix
        {
            get { return Storage.GetValue<string>("Prefix.ProcessPrefix", null); }
            set { Storage.SetValue("Prefix.ProcessPrefix", value, this.GetDisplayName(nameof(ProcessPrefix))); }
        }

        /// <summary>
        /// Unlike the other prefixes, this one is in the Location group. Save rewrites it only when
        /// AllowedGroups yields "Location", which happens when a licensed module flag has that
        /// name.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Lokalizacja",GroupName = "Location")]
        public string LocationPrefix
        {
            get { return Storage.GetValue<string>("Prefix.LocationPrefix", null); }
            set { Storage.SetValue("Prefix.LocationPrefix", value, this.GetDisplayName(nameof(LocationPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Linia marszruty")]
        public string RoutingLinePrefix
        {
            get { return Storage.GetValue<string>("Prefix.RoutingLinePrefix", null); }
            set { Storage.SetValue("Prefix.RoutingLinePrefix", value, this.GetDisplayName(nameof(RoutingLinePrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Linia harmonogramu")]
        public string SchedulePrefix
        {
            get { return Storage.GetValue<string>("Prefix.SchedulePrefix", null); }
            set { Storage.SetValue("Prefix.SchedulePrefix", value, this.GetDisplayName(nameof(SchedulePrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Maszyna")]
        public string MachinePrefix
        {
            get { return Storage.GetValue<string>("Prefix.MachinePrefix", null); }
            set { Storage.SetValue("Prefix.MachinePrefix", value, this.GetDisplayName(nameof(MachinePrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Odpad przy realizacji")]
        public string ScrapPrefix
        {
            get { return Storage.GetValue<string>("Prefix.ScrapPrefix", null); }
            set { Storage.SetValue("Prefix.ScrapPrefix", value, this.GetDisplayName(nameof(ScrapPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Zdarzenie realizacji")]
        public string EventPrefix
        {
            get { return Storage.GetValue<string>("Prefix.EventPrefix", null); }
            set { Storage.SetValue("Prefix.EventPrefix", value, this.GetDisplayName(nameof(EventPrefix))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Patia magazynowa")]
        public string LotPrefix
        {
            get { return Storage.GetValue<string>("Prefix.LotPrefix", null); }
            set { Storage.SetValue("Prefix.LotPrefix", value, this.GetDisplayName(nameof(LotPrefix))); }
        }

        /// <summary>
        /// Grouped under Montage, so Save rewrites it only when a licensed module flag has that
        /// name.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Urządzenie", GroupName = "Montage")]
        public string DevicePrefix
        {
            get { return Storage.GetValue<string>("Prefix.DevicePrefix", null); }
            set { Storage.SetValue("Prefix.DevicePrefix", value, this.GetDisplayName(nameof(DevicePrefix))); }
        }

        /// <summary>
        /// The MachineCrash options that follow share one group, so Save rewrites them all or none
        /// of them, depending on whether a licensed module flag has that name.
        /// </summary>
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Kod zdarzenia", GroupName = "MachineCrash")]
        public string CrashReportEvent
        {
            get { return Storage.GetValue<string>("MachineCrash.CrashReportEvent", null); }
            set { Storage.SetValue("MachineCrash.CrashReportEvent", value, this.GetDisplayName(nameof(CrashReportEvent))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Kategorie awarii", GroupName = "MachineCrash")]
        public string CrashReasons
        {
            get { return Storage.GetValue<string>("MachineCrash.MachineCrashReasons", null); }
            set { Storage.SetValue("MachineCrash.MachineCrashReasons", value, this.GetDisplayName(nameof(CrashReasons))); }
        }

        /// <summary>
        /// Splits CrashReasons on commas and trims each piece. Null or empty text yields an empty
        /// sequence rather than null. Example: "A, B ,C" gives "A", "B", "C". "A,,B" keeps an empty
        /// string as its middle entry. The split runs again on every read.
        /// </summary>
        public static IEnumerable<string> MachineCrashReasons
        {
            get
            {
                var crs = Instance.CrashReasons;
                return !string.IsNullOrEmpty(crs) ? crs.Split(',').Select(s => s.Trim()) : Enumerable.Empty<string>();
            }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Przyczyny awarii", GroupName = "MachineCrash")]
        public string CrashFailureReasons
        {
            get { return Storage.GetValue<string>("MachineCrash.MachineCrashFailureReasons", null); }
            set { Storage.SetValue("MachineCrash.MachineCrashFailureReasons", value, this.GetDisplayName(nameof(CrashFailureReasons))); }
        }

        /// <summary>
        /// Same comma-split and trim rule as MachineCrashReasons, applied to CrashFailureReasons.
        /// </summary>
        public static IEnumerable<string> MachineCrashFailureReasons
        {
            get
            {
                var frs = Instance.CrashFailureReasons;
                return !string.IsNullOrEmpty(frs) ? frs.Split(',').Select(s => s.Trim()) : Enumerable.Empty<string>();
            }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Kategorie awarii maszyn dla których trzeba wskazać przyczynę awarii", GroupName = "MachineCrash")]
        public string CrashCategoryWithFailureReasons
        {
            get { return Storage.GetValue<string>("MachineCrash.MachineCrashCategoryWithFailureReasons", null); }
            set { Storage.SetValue("MachineCrash.MachineCrashCategoryWithFailureReasons", value, this.GetDisplayName(nameof(CrashCategoryWithFailureReasons))); }
        }

        /// <summary>
        /// Same comma-split and trim rule over CrashCategoryWithFailureReasons. Unlike the two
        /// lists above, this is an instance member, but it reads its text through Instance.
        /// </summary>
        public IEnumerable<string> MachineCrashCategoryWithFailureReasons
        {
            get
            {
                var fc = Instance.CrashCategoryWithFailureReasons;
                return !string.IsNullOrEmpty(fc) ? fc.Split(',').Select(s => s.Trim()) : Enumerable.Empty<string>();
            }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Cecha wskazująca, że pracownik jest mechanikiem", GroupName = "MachineCrash")]
        public string EmTechByFeatue
        {
            get { return Storage.GetValue<string>("MachineCrash.EmTechByFeatue", null); }
            set { Storage.SetValue("MachineCrash.EmTechByFeatue", value, this.GetDisplayName(nameof(EmTechByFeatue))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Cecha wskazująca, że pracownik jest kierownikiem", GroupName = "MachineCrash")]
        public string EmSupervisorByFeatue
        {
            get { return Storage.GetValue<string>("MachineCrash.EmSupervisorByFeatue", null); }
            set { Storage.SetValue("MachineCrash.EmSupervisorByFeatue", value, this.GetDisplayName(nameof(EmSupervisorByFeatue))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Cecha referencyjna do pracownika wskazująca na mechanika maszyny", GroupName = "MachineCrash")]
        public string MachineTechByFeatue
        {
            get { return Storage.GetValue<string>("MachineCrash.MachineTechByFeatue", null); }
            set { Storage.SetValue("MachineCrash.MachineTechByFeatue", value, this.GetDisplayName(nameof(MachineTechByFeatue))); }
        }

        [Display(Name = "Czas automatycznego odświeżania stanów maszyn",GroupName = "MachineCrash")]
        [DisplayFormat(DataFormatString = "N0")]
        public int MachineStateRefreshTime
        {
            get { return Storage.GetValue("MachineCrash.MachineStateRefreshTime", 0); }
            set { Storage.SetValue("MachineCrash.MachineStateRefreshTime", value, this.GetDisplayName(nameof(MachineStateRefreshTime))); }
        }

        [Display(Name = "Pokazuj pole do wpowadzenia opisu naprawy",GroupName = "MachineCrash")]
        public bool MachineCrashAllowDesc
        {
            get { return Storage.GetValue("MachineCrash.MachineCrashAllowDesc", false); }
            set { Storage.SetValue("MachineCrash.MachineCrashAllowDesc", value, this.GetDisplayName(nameof(MachineCrashAllowDesc))); }
        }

        [Display(Name = "Wyświetlanie przycisków awarii maszyn w nagłówku strony",GroupName = "MachineCrash")]
        public bool MachineCrashButtonInHeader
        {
            get { return Storage.GetValue("MachineCrash.MachineCrashButtonInHeader", false); }
            set { Storage.SetValue("MachineCrash.MachineCrashButtonInHeader", value, this.GetDisplayName(nameof(MachineCrashButtonInHeader))); }
        }

        [Display(Name = "Możliwość zgłaszania awarii maszyn bez logowania",GroupName = "MachineCrash")]
        public bool MachineCrashAnonymously
        {
            get { return Storage.GetValue("MachineCrash.MachineCrashAnonymously", false); }
            set { Storage.SetValue("MachineCrash.MachineCrashAnonymously", value, this.GetDisplayName(nameof(MachineCrashAnonymously))); }
        }

        /// <summary>
        /// Read default is 50, unlike most integer options here, which fall back to 0.
        /// </summary>
        [Display(Name = "Maksymalny procent nadprodukcji paczki ",GroupName = "Package")]
        [DisplayFormat(DataFormatString = "N0")]
        public int MaxPackageOverproduction
        {
            get { return Storage.GetValue("Package.MaxPackageOverproduction", 50); }
            set { Storage.SetValue("Package.MaxPackageOverproduction", value, this.GetDisplayName(nameof(MaxPackageOverproduction))); }
        }

        [Display(Name = "Cecha procesu wskazująca że ma być rejestrowana waga paczki",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string RegWeightProcFeature
        {
            get { return Storage.GetValue<string>("Package.RegWeightProcFeature", null); }
            set { Storage.SetValue("Package.RegWeightProcFeature", value, this.GetDisplayName(nameof(RegWeightProcFeature))); }
        }

        [Display(Name = "Maksymalna waga paczki", GroupName = "Package")]
        [DisplayFormat(DataFormatString = "N0")]
        public int MaxPackageWeight
        {
            get { return Storage.GetValue("Package.MaxPackageWeight", 0); }
            set { Storage.SetValue("Package.MaxPackageWeight", value, this.GetDisplayName(nameof(MaxPackageWeight))); }
        }


        [Display(Name = "Maksymalna różnica procentowa odczytu z wagi a wagi z struktury",GroupName = "Package")]
        [DisplayFormat(DataFormatString = "N0")]
        public int MaxPackageWeightDiffPercent
        {
            get { return Storage.GetValue("Package.MaxPackageWeightDiffPercent", 0); }
            set { Storage.SetValue("Package.MaxPackageWeightDiffPercent", value, this.GetDisplayName(nameof(MaxPackageWeightDiffPercent))); }
        }

        [Display(Name = "Kod stanowiska na którym wystawiane są dokumenty połproduktów",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSubIssueWorkCenterShortcut
        {
            get { return Storage.GetValue<string>("Package.PackageSubIssueWorkCenterShortcut", null); }
            set { Storage.SetValue("Package.PackageSubIssueWorkCenterShortcut", value, this.GetDisplayName(nameof(PackageSubIssueWorkCenterShortcut))); }
        }

        [Display(Name = "Kod definicji dokumentu przychodowego",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSubInputStore
        {
            get { return Storage.GetValue<string>("Package.PackageSubInputStore", null); }
            set { Storage.SetValue("Package.PackageSubInputStore", value, this.GetDisplayName(nameof(PackageSubInputStore))); }
        }

        [Display(Name = "Kod magazynu dokumentu przychodowego",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSubInputDocumentDef
        {
            get { return Storage.GetValue<string>("Package.PackageSubInputDocumentDef", null); }
            set { Storage.SetValue("Package.PackageSubInputDocumentDef", value, this.GetDisplayName(nameof(PackageSubInputDocumentDef))); }
        }

        [Display(Name = "Kod magazynu dokumentu rozchodowego",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSubOutputStore
        {
            get { return Storage.GetValue<string>("Package.PackageSubOutputStore", null); }
            set { Storage.SetValue("Package.PackageSubOutputStore", value, this.GetDisplayName(nameof(PackageSubOutputStore))); }
        }

        [Display(Name = "Kod definicji dokumentu rozchodowego",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSubOutputDocumentDef
        {
            get { return Storage.GetValue<string>("Package.PackageSubOutputDocumentDef", null); }
            set { Storage.SetValue("Package.PackageSubOutputDocumentDef", value, this.GetDisplayName(nameof(PackageSubOutputDocumentDef))); }
        }

        [Display(Name = "Format kodu półproduktu",GroupName = "Package")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string PackageSubInputItemFormat
        {
            get { return Storage.GetValue<string>("Package.PackageSubInputItemFormat", null); }
            set { Storage.SetValue("Package.PackageSubInputItemFormat", value, this.GetDisplayName(nameof(PackageSubInputItemFormat))); }
        }

        /// <summary>
        /// The paint-related stores and document definitions that follow use the same Setting.Get
        /// pattern as the logistic ones. Each casts the stored Value when present and falls back to
        /// an All().Get() query when absent.
        /// </summary>
        public static Store PrirorenInputStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.InputStore");
                if(setting != null)
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputStore", value); }
        }

        /// <summary>
        /// Unlike its neighbours, this one reads a plain string through Setting.GetValue with null
        /// as the default. There is no object fallback, so unset means null.
        /// </summary>
        public static string PrirorenInputStoreFDef
        {
            get { return Worm.Settings.Setting.GetValue<string>("Logistic.Document.Priroren.InputStoreFDef", null); }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputStoreFDef", value); }
        }

        public static Store PrirorenInputSecondStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.InputSecondStore");
                if(setting != null)
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputSecondStore", value); }
        }

        public static DocumentDef PrirorenInputDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.InputDocumentDef");
                if(setting != null)
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputDocumentDef", value); }
        }

        public static DocumentDef PrirorenIssueDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.IssueDocumentDef");
                if(setting != null)
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.IssueDocumentDef", value); }
        }

        public static DocumentDef PrirorenInputPaintDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.InputPaintDocumentDef");
                if(setting != null)
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputPaintDocumentDef", value); }
        }


        public static Store PrirorenIssueStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.IssueStore");
                if(setting != null)
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.IssueStore", value); }
        }

        public static Store PrirorenInputPaintStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.InputPaintStore");
                if(setting != null)
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set { Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputPaintStore", value); }
        }

        [Display(Name = "Cecha towaru wskazująca na grupę asortymentu",GroupName = "Priroren")]
        public string ArticleGroupFeature
        {
            // The paint group's options are stored under Campaign.* keys while their GroupName
            // differs, which shows that the key prefix and the Display group are independent.
            get { return Storage.GetValue<string>("Campaign.ArticleGroupFeature", null); }
            set { Storage.SetValue("Campaign.ArticleGroupFeature", value, this.GetDisplayName(nameof(ArticleGroupFeature))); }
        }

        [Display(Name = "Filtr daty zamówień", GroupName = "Priroren")]
        public DateFilterType SalesOrderFilterType
        {
            // Defaults to Current, whereas ValsazaOrderFilterType in the glass-cutting group
            // defaults to All.
            get { return Storage.GetValue("Campaign.SalesOrderFilterType", DateFilterType.Current); }
            set { Storage.SetValue("Campaign.SalesOrderFilterType", value, this.GetDisplayName(nameof(SalesOrderFilterType))); }
        }

        [Display(Name = "Definicje dokumentów zewnętrznych dostępne w kreatorze", GroupName = "Priroren")]
        public string ExternalOrderDefs
        {
            get { return Storage.GetValue<string>("Campaign.ExternalOrderDefs", null); }
            set { Storage.SetValue("Campaign.ExternalOrderDefs", value, this.GetDisplayName(nameof(ExternalOrderDefs))); }
        }

        [Display(Name = "Definicje dokumentów wewnętrznych dostępne w kreatorze", GroupName = "Priroren")]
        public string InternalOrderDefs
        {
            get { return Storage.GetValue<string>("Campaign.InternalOrderDefs", null); }
            set { Storage.SetValue("Campaign.InternalOrderDefs", value, this.GetDisplayName(nameof(InternalOrderDefs))); }
        }

        [Display(Name = "List magazynów dostępnych w kreatorze", GroupName = "Priroren")]
        public string OrderCreatorStoresShortcut
        {
            get { return Storage.GetValue<string>("Campaign.OrderCreatorStores", null); }
            set { Storage.SetValue("Campaign.OrderCreatorStores", value, this.GetDisplayName(nameof(OrderCreatorStoresShortcut))); }
        }

        [Display(Name = "Kod procesu Malowanie", GroupName = "Priroren")]
        public string PaintProcessShortcut
        {
            get { return Storage.GetValue<string>("Campaign.PaintProcess", null); }
            set { Storage.SetValue("Campaign.PaintProcess", value, this.GetDisplayName(nameof(PaintProcessShortcut))); }
        }

        [Display(Name = "Nadprodukcja malowanie", GroupName = "Priroren")]
        [DisplayFormat(DataFormatString = "N0")]
        public int MaxPaintOverproduction
        {
            get { return Storage.GetValue("Campaign.MaxPaintOverproduction", 0); }
            set { Storage.SetValue("Campaign.MaxPaintOverproduction", value, this.GetDisplayName(nameof(MaxPaintOverproduction))); }
        }

        [Display(Name = "Czas blokowania przycisków po otwarciu widoku (ms)", GroupName = "Priroren")]
        [DisplayFormat(DataFormatString = "N0")]
        public int OnClickTimeout
        {
            // Read default is 1500, one of the few integer options with a non-zero fallback.
            get { return Storage.GetValue("Campaign.OnClickTimeout", 1500); }
            set { Storage.SetValue("Campaign.OnClickTimeout", value, this.GetDisplayName(nameof(OnClickTimeout))); }
        }

        [Display(Name = "Lokalizacja odapadu użytkowego Priroren", GroupName = "Priroren")]
        public string PrirorenScrapLocation
        {
            get { return Storage.GetValue<string>("Campaign.PrirorenScrapLocation", null); }
            set { Storage.SetValue("Campaign.PrirorenScrapLocation", value, this.GetDisplayName(nameof(PrirorenScrapLocation))); }
        }

        [Display(Name = "Lokalizacja tymczasowa Priroren", GroupName = "Priroren")]
        public string PrirorenTempIssueLocation
        {
            get { return Storage.GetValue<string>("Campaign.PrirorenTempIssueLocation", null); }
            set { Storage.SetValue("Campaign.PrirorenTempIssueLocation", value, this.GetDisplayName(nameof(PrirorenTempIssueLocation))); }
        }

        [Display(Name = "Pokazuj wykonane pozycje zleceń", GroupName = "Priroren")]
        [DisplayFormat(DataFormatString = "N0")]
        public int IsDoneLinesLimit
        {
            get { return Storage.GetValue("Campaign.IsDoneLinesLimit", -1); }
            set { Storage.SetValue("Campaign.IsDoneLinesLimit", value, this.GetDisplayName(nameof(IsDoneLinesLimit))); }
        }

        /// <summary>
        /// Splits OrderCreatorStoresShortcut on commas and looks each piece up by name through
        /// NamedEnovaObject&lt;Store&gt;.Get. Pieces that find no store are dropped, so an unknown
        /// code disappears from the list without any error. The pieces are not trimmed, so "A, B"
        /// looks up "A" and " B". Null text yields an empty sequence. The query is lazy and runs
        /// the lookups again on every enumeration.
        /// </summary>
        public static IEnumerable<Store> OrderCreatorStores
        {
            get
            {
                var sc = Instance.OrderCreatorStoresShortcut;
                return sc != null ? sc.Split(',').Select(ss => NamedEnovaObject<Store>.Get(ss)).Where(s => s != null) : Enumerable.Empty<Store>();
            }
        }

        [Display(Name = "Definicja dokumentu wydania Przekwalifikowanie Priroren", GroupName = "Priroren")]
        public string PrirorenChangeKindOutputDocDef
        {
            get { return Storage.GetValue<string>("Campaign.PrirorenChangeKindOutputDocDef", null); }
            set { Storage.SetValue("Campaign.PrirorenChangeKindOutputDocDef", value, this.GetDisplayName(nameof(PrirorenChangeKindOutputDocDef))); }
        }

        [Display(Name = "Definicja dokumentu przyjęcia Przekwalifikowanie Priroren", GroupName = "Priroren")]
        public string PrirorenChangeKindInputDocDef
        {
            get { return Storage.GetValue<string>("Campaign.PrirorenChangeKindInputDocDef", null); }
            set { Storage.SetValue("Campaign.PrirorenChangeKindInputDocDef", value, this.GetDisplayName(nameof(PrirorenChangeKindInputDocDef))); }
        }

        [Display(Name = "Cecha wzkazująca że pracownik może dokonać przekwalfikowania Priroren ", GroupName = "Priroren")]
        public string AllowChangeKindFDef
        {
            get { return Storage.GetValue<string>("Campaign.AllowChangeKindFDef", null); }
            set { Storage.SetValue("Campaign.AllowChangeKindFDef", value, this.GetDisplayName(nameof(AllowChangeKindFDef))); }
        }

        [Display(Name = "SAdres Aello", GroupName = "Checkout")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AelloServiveUrl
        {
            get { return Storage.GetValue<string>("CheckOut.AelloServiveUrl", null); }
            set { Storage.SetValue("CheckOut.AelloServiveUrl", value, this.GetDisplayName(nameof(AelloServiveUrl))); }
        }

        [Display(Name = "Token firmy Aello", GroupName = "Checkout")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string AelloToken
        {
            get { return Storage.GetValue<string>("CheckOut.AelloToken", null); }
            set { Storage.SetValue("CheckOut.AelloToken", value, this.GetDisplayName(nameof(AelloToken))); }
        }

        [Display(Name="Sprwdzaj poprawną koleność procesów",GroupName = "Checkout")]
        public bool CheckReadOrder
        {
            get { return Storage.GetValue("CheckOut.CheckReadOrder", false); }
            set { Storage.SetValue("CheckOut.CheckReadOrder",value, this.GetDisplayName(nameof(CheckReadOrder))); }
        }

        /// <summary>
        /// Glass-cutting document definition using the same Setting-backed get-or-fallback rule,
        /// written with an expression-bodied setter.
        /// </summary>
        public static DocumentDef ValsazaIssueDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.ValsazaLabor.ValsazaIssueDocumentDef");
                if (setting != null)
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaIssueDocumentDef", value);
        }

        [Display(Name = "Rejestruj pracowników", GroupName = "Valsaza")]
        public bool RegisterEmployees
        {
            get { return Storage.GetValue("GlassCutting.RegisterEmployees", false); }
            set { Storage.SetValue("GlassCutting.RegisterEmployees", value, this.GetDisplayName(nameof(RegisterEmployees))); }
        }

        /// <summary>
        /// Relation definitions follow the same rule with RelationDef: the stored Value is cast
        /// when present, and RelationDef.All().Get() is used otherwise.
        /// </summary>
        public static RelationDef ValsazaIssueRelationDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.ValsazaLabor.ValsazaIssueRelationDocumentDef");
                if (setting != null)
                    return (RelationDef)setting.Value;
                return RelationDef.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaIssueRelationDocumentDef", value);
        }

        public static RelationDef ValsazaUsableIssueRelationDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.ValsazaLabor.ValsazaUsableIssueRelationDocumentDef");
                if (setting != null)
                    return (RelationDef)setting.Value;
                return RelationDef.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaUsableIssueRelationDocumentDef", value);
        }

        public static RelationDef PrirorenInputRelationDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.InputRelationDocumentDef");
                if (setting != null)
                    return (RelationDef)setting.Value;
                return RelationDef.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.InputRelationDocumentDef", value);
        }

        public static RelationDef PrirorenIssueRelationDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.Priroren.IssueRelationDocumentDef");
                if (setting != null)
                    return (RelationDef)setting.Value;
                return RelationDef.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.Priroren.IssueRelationDocumentDef", value);
        }
        
        /// <summary>
        /// Each of these Id shortcuts runs the whole getter again, Setting lookup and fallback
        /// query included, before reading Id; nothing is cached between reads.
        /// </summary>
        public static int ValsazaIssueRelationDocumentDefId => ValsazaIssueRelationDocumentDef.Id;

        public static int ValsazaUsableIssueRelationDocumentDefId => ValsazaUsableIssueRelationDocumentDef.Id;

        public static int PrirorenInputRelationDocumentDefId => PrirorenInputRelationDocumentDef.Id;

        public static int PrirorenIssueRelationDocumentDefId => PrirorenIssueRelationDocumentDef.Id;




        public static DocumentDef ValsazaUsableIssueDocumentDef
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.ValsazaLabor.ValsazaUsableIssueDocumentDef");
                if (setting != null)
                    return (DocumentDef)setting.Value;
                return DocumentDef.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaUsableIssueDocumentDef", value);
        }

        public static Store ValsazaUsableStore
        {
            get
            {
                var setting = Worm.Settings.Setting.Get("Logistic.Document.ValsazaLabor.ValsazaUsableStore");
                if (setting != null)
                    return (Store)setting.Value;
                return DbObject<Store>.All().Get();
            }
            set => Worm.Settings.Setting.SetValue("Logistic.Document.ValsazaLabor.ValsazaUsableStore", value);
        }

        [Display(Name = "Wskazuj partie przy rolziczaniu stołu",GroupName="Valsaza")]
        public bool ValsazaUseLot
        {
            // The two glass-cutting flags here default to true, so they are active until false is
            // explicitly saved.
            get => Storage.GetValue("Valsaza.ValsazaUseLot", true);
            set => Storage.SetValue("Valsaza.ValsazaUseLot", value, this.GetDisplayName(nameof(ValsazaUseLot)));
        }

        [Display(Name = "Automatycznie wystawiaj dokumenty RW i PW", GroupName = "Valsaza")]
        public bool ValsazaAutoRwPw
        {
            get => Storage.GetValue("Valsaza.ValsazaAutoRwPw", true);
            set => Storage.SetValue("Valsaza.ValsazaAutoRwPw", value, this.GetDisplayName(nameof(ValsazaAutoRwPw)));
        }

        [Display(Name = "Kod cechy nr programu", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValsazaProgramFeatureShortcut
        {
            // These feature, process and dictionary codes have non-null literal defaults, so they
            // yield a code even when never saved. When Save runs, that literal is persisted as the
            // stored value.
            get => Storage.GetValue<string>("Valsaza.ValsazaProgramFeatureShortcut", "NrProgramu");
            set => Storage.SetValue("Valsaza.ValsazaProgramFeatureShortcut", value, this.GetDisplayName(nameof(ValsazaProgramFeatureShortcut)));
        }

        [Display(Name = "Kod procesu cięcia", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValsazaProcessShortcut
        {
            get => Storage.GetValue<string>("Valsaza.ValsazaProcessShortcut", "10");
            set => Storage.SetValue("Valsaza.ValsazaProcessShortcut", value, this.GetDisplayName(nameof(ValsazaProcessShortcut)));
        }

        [Display(Name = "Kod cechy następny process", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValsazaNextProcessFeatureShortcut
        {
            get => Storage.GetValue<string>("Valsaza.ValsazaNextProcessFeatureShortcut", "NextProcessOpty");
            set => Storage.SetValue("Valsaza.ValsazaNextProcessFeatureShortcut", value, this.GetDisplayName(nameof(ValsazaNextProcessFeatureShortcut)));
        }

        [Display(Name = "Pole sortowania pozycji programu", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValsazaLinesSortField
        {
            get => Storage.GetValue<string>("Valsaza.ValsazaLinesSortField", null);
            set => Storage.SetValue("Valsaza.ValsazaLinesSortField", value, this.GetDisplayName(nameof(ValsazaLinesSortField)));
        }

        [Display(Name = "Kod cechy oznaczjącej, że dana pozycja zlecenia została wykonana", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValsazaIsFinishedFeatureShortcut
        {
            get => Storage.GetValue<string>("Valsaza.ValsazaIsFinishedFeatureShortcut", "IsFinished");
            set => Storage.SetValue("Valsaza.ValsazaIsFinishedFeatureShortcut", value, this.GetDisplayName(nameof(ValsazaIsFinishedFeatureShortcut)));
        }

        [Display(Name = "Kod słownika zawierającego listę rodzin szkła", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ValsazaFamDictionaryShortcut
        {
            get => Storage.GetValue<string>("Valsaza.ValsazaFamDictionaryShortcut", "FAM");
            set => Storage.SetValue("Valsaza.ValsazaFamDictionaryShortcut", value, this.GetDisplayName(nameof(ValsazaFamDictionaryShortcut)));
        }

        [Display(Name = "Filtr daty utworzenia pozycji zlecenia", GroupName = "Valsaza")]
        public DateFilterType ValsazaOrderFilterType
        {
            // Defaults to All, unlike the paint group's SalesOrderFilterType, which defaults to
            // Current.
            get { return Storage.GetValue("Valsaza.ValsazaOrderFilterType", DateFilterType.All); }
            set { Storage.SetValue("Valsaza.ValsazaOrderFilterType", value, this.GetDisplayName(nameof(ValsazaOrderFilterType))); }
        }

        [Display(Name = "Nazwa cechy Kontrahenta zawierająca alias", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ContractorNameFeatureDef
        {
            get { return Storage.GetValue<string>("Valsaza.ContractorNameFeatureDef", null); }
            set { Storage.SetValue("Valsaza.ContractorNameFeatureDef", value, this.GetDisplayName(nameof(ContractorNameFeatureDef))); }
        }

        [Display(Name = "Domyślna lokalizacja odapadu użytkowego powstałego przy rozliczeniu stołu", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string DefaultScrapLocation
        {
            get { return Storage.GetValue<string>("Valsaza.DefaultScrapLocation", null); }
            set { Storage.SetValue("Valsaza.DefaultScrapLocation", value, this.GetDisplayName(nameof(DefaultScrapLocation))); }
        }

        [Display(Name = "Definicja zamówienia cięcie szkła", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CuttingOrderDef
        {
            get { return Storage.GetValue<string>("Valsaza.CuttingOrderDef", null); }
            set { Storage.SetValue("Valsaza.CuttingOrderDef", value, this.GetDisplayName(nameof(CuttingOrderDef))); }
        }

        [Display(Name = "Cięcie szkła magazyn docelowy MM", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CuttingOrderMmInStore
        {
            get { return Storage.GetValue<string>("Valsaza.CuttingOrderMMInStore", null); }
            set { Storage.SetValue("Valsaza.CuttingOrderMMInStore", value, this.GetDisplayName(nameof(CuttingOrderMmInStore))); }
        }

        [Display(Name = "Cięcie szkła definicja wydania z magazynu", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string CuttingOrderStoreDocDef
        {
            get { return Storage.GetValue<string>("Valsaza.CuttingOrderStoreDocDef", null); }
            set { Storage.SetValue("Valsaza.CuttingOrderStoreDocDef", value, this.GetDisplayName(nameof(CuttingOrderStoreDocDef))); }
        }

        [Display(Name = "Zamówienie produkcyjne - magazyn przyjęcia", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ManufactureOrderInputStore
        {
            get { return Storage.GetValue<string>("Valsaza.ManufactureOrderInputStore", null); }
            set { Storage.SetValue("Valsaza.ManufactureOrderInputStore", value, this.GetDisplayName(nameof(ManufactureOrderInputStore))); }
        }

        [Display(Name = "Zamówienie produkcyjne - definicja dokumentu przyjęcia", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ManufactureOrderInputDocumentDef
        {
            get { return Storage.GetValue<string>("Valsaza.ManufactureOrderInputDocumentDef", null); }
            set { Storage.SetValue("Valsaza.ManufactureOrderInputDocumentDef", value, this.GetDisplayName(nameof(ManufactureOrderInputDocumentDef))); }
        }

        [Display(Name = "Definicja zamówienia produkcyjnego", GroupName = "Valsaza")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string ManufactureOrderDef
        {
            get { return Storage.GetValue<string>("Valsaza.ManufactureOrderDef", null); }
            set { Storage.SetValue("Valsaza.ManufactureOrderDef", value, this.GetDisplayName(nameof(ManufactureOrderDef))); }
        }

        [Display(Name = "Metoda rejestracji (TimeSheet, Labor, (TimeSheet,Labor))", GroupName = "Rcp")]
        public string RcpModeSett
        {
            // The default text "TimeSheet,Labor" parses to both flags, so IsRcpLaborMode and
            // IsRcpSheetMode are both true until another value is saved.
            get { return Storage.GetValue<string>("Rcp.RcpMode", "TimeSheet,Labor"); }
            set
            {
                Storage.SetValue("Rcp.RcpMode", value, this.GetDisplayName(nameof(RcpModeSett)));
                // Resets the instance cache so RcpMode re-parses the new text on its next read.
                _rcpMode = null;
            }
        }

        public RcpMode RcpMode
        {
            // Parses once per instance through ParseEnum. Empty text gives the zero value, so
            // neither mode flag is set. An unknown name throws on every read, because nothing is
            // cached after a throw.
            get { return _rcpMode ?? (_rcpMode = ParseEnum<RcpMode>(RcpModeSett)).Value; }
        }

        public bool IsRcpLaborMode
        {
            // Flag test on the parsed mode. Example: stored "Labor" makes this true and
            // IsRcpSheetMode false; the default "TimeSheet,Labor" makes both true.
            get { return RcpMode.HasFlag(RcpMode.Labor); }
        }

        public bool IsRcpSheetMode
        {
            get { return RcpMode.HasFlag(RcpMode.TimeSheet); }
        }

        [Display(Name = "Możliwość rejestracji wielu procesów na raz", GroupName = "Rcp")]
        public string ConcurrentOperations
        {
            get { return Storage.GetValue<string>("Rcp.AllowConcurrentOperations", null); }
            set { Storage.SetValue("Rcp.AllowConcurrentOperations", value, this.GetDisplayName(nameof(ConcurrentOperations))); }
        }

        public static Operations AllowConcurrentOperations
        {
            get
            {
                var s = Instance.ConcurrentOperations;
                // Null or empty text is treated as the single name DenyMultipleOperations.
                // Otherwise the text is cut into the pieces that s.Lines(";") produces, and each
                // piece is trimmed.
                var lst = string.IsNullOrEmpty(s) ? new List<string>(new[] { "DenyMultipleOperations" }) : s.Lines(";").Select(ln => ln.Trim()).ToList();
                // Starts from DenyMultipleOperations and ORs in every piece that Enum.TryParse
                // accepts. Pieces that do not parse are skipped, so unlike ParseEnum this never
                // throws on bad text. Enum.TryParse also accepts a number or a comma-separated
                // list within one piece. Example: "X; typo" with X a member gives
                // DenyMultipleOperations|X.
                var result = Operations.DenyMultipleOperations;
                foreach (var str in lst)
                {
                    Operations l;
                    if (Enum.TryParse(str, out l))
                        result |= l;
                }
                return result;
            }
        }


        [Display(Name = "Wyłącz możliwość wprowadzania kodów z klawiatury",GroupName = "Rcp")]
        public bool DisableKeyboardInput
        {
            get { return Storage.GetValue<bool>("Rcp.DisableKeyboardInput", false); }
            set { Storage.SetValue("Rcp.DisableKeyboardInput", value, this.GetDisplayName(nameof(DisableKeyboardInput))); }
        }

        [Display(Name = "Rejestracja tylko na jednego pracownika",GroupName = "Rcp")]
        public bool SingleEmployee
        {
            get { return Storage.GetValue<bool>("Rcp.SingleEmployee", false); }
            set { Storage.SetValue("Rcp.SingleEmployee", value, this.GetDisplayName(nameof(SingleEmployee))); }
        }

        [Display(Name = "Włącz możliwość zapisu obsady stanowiska", GroupName = "Rcp")]
        public bool AllowSaveStaff
        {
            // Read default is true, unlike the other Rcp flags here, which default to false.
            get { return Storage.GetValue<bool>("Rcp.AllowSaveStaff", true); }
            set { Storage.SetValue("Rcp.AllowSaveStaff", value, this.GetDisplayName(nameof(AllowSaveStaff))); }
        }

        [Display(Name = "Włącz możliwość rejestrowania czasu procesu dla wielu maszyn", GroupName = "Rcp")]
        public bool RegisterProcessToManyMachines
        {
            get { return Storage.GetValue<bool>("Rcp.RegisterProcessToManyMachines", false); }
            set { Storage.SetValue("Rcp.RegisterProcessToManyMachines", value, this.GetDisplayName(nameof(RegisterProcessToManyMachines))); }
        }



        [Display(Name = "Włącz możliwość wybrania pracownika z listy", GroupName = "Rcp")]
        public bool AllowEmployeeList
        {
            get { return Storage.GetValue<bool>("Rcp.AllowChooseEmployee", false); }
            set { Storage.SetValue("Rcp.AllowChooseEmployee", value, this.GetDisplayName(nameof(AllowEmployeeList))); }
        }

        [Display(Name = "Cecha filtrująca listę pracowników", GroupName = "Rcp")]
        public string EmployeeFilterFeatureName
        {
            get { return Storage.GetValue<string>("Rcp.EmployeeFilterFeature", null); }
            // A null value is written as an empty string, so the key always receives text.
            set { Storage.SetValue("Rcp.EmployeeFilterFeature", value ?? "", this.GetDisplayName(nameof(EmployeeFilterFeatureName))); }
        }

        public FeatureDef EmployeeFilterFeature
        {
            // Looks up the FeatureDef on the employee type by EmployeeFilterFeatureName. A found
            // definition is kept in _employeeFilterFeature for later reads of this instance. A
            // null result is not kept, so the lookup repeats on the next read.
            get { return _employeeFilterFeature ?? (_employeeFilterFeature = FeatureDef.Get(typeof(Lorvirix.Manufacture.Business.Employee), EmployeeFilterFeatureName)); }
        }


        [Display(Name = "Włącz rejstrację maszyny", GroupName = "Rcp")]
        public bool AllowChooseMachine
        {
            get { return Storage.GetValue<bool>("Rcp.MachineSelectionInRCP", false); }
            set { Storage.SetValue("Rcp.MachineSelectionInRCP", value, this.GetDisplayName(nameof(AllowChooseMachine))); }
        }

        [Display(Name = "Możliwość wyboru maszyny z listy", GroupName = "Rcp")]
        public MachineSource MachineList
        {
            // Read default is MachineSource.None.
            get { return Storage.GetValue<MachineSource>("Rcp.MachineList", MachineSource.None); }
            set { Storage.SetValue("Rcp.MachineList", value, this.GetDisplayName(nameof(MachineList))); }
        }


        [Display(Name = "Możliwość rejestracji na innej maszynie niż w harmonogramie", GroupName = "Rcp")]
        public bool AllowChangeScheduleMachine
        {
            get { return Storage.GetValue<bool>("Rcp.AllowChangeScheduleMachine", false); }
            set { Storage.SetValue("Rcp.AllowChangeScheduleMachine", value, this.GetDisplayName(nameof(AllowChangeScheduleMachine))); }
        }

        [Display(Name = "Precyzja rejestracji czasu pracy",GroupName = "Rcp")]
        public TimePrecision RcpTimePrecision
        {
            // Read default is TimePrecision.Minute.
            get { return Storage.GetValue("Rcp.RcpTimePrecision", TimePrecision.Minute); }
            set { Storage.SetValue("Rcp.RcpTimePrecision", value, this.GetDisplayName(nameof(RcpTimePrecision))); }
        }

        [Display(Name = "Wyłącz sprawdzanie zgodności stanowiska roboczego dla procesu i maszyny w pozaprodukcyjnych",GroupName = "Rcp")]
        public bool RcpTsDoNotCheckWorkCenter
        {
            get { return Storage.GetValue<bool>("Rcp.RcpTSDoNotCheckWorkCenter", false); }
            set { Storage.SetValue("Rcp.RcpTsDoNotCheckWorkCenter", value, this.GetDisplayName(nameof(RcpTsDoNotCheckWorkCenter))); }
        }

        /// <summary>
        /// The Issue group is not a module name. AllowedGroups adds it when Issue, SubIssue or
        /// SetIssue is licensed, so these options are rewritten by Save under any of those three
        /// modules.
        /// </summary>
        [Display(Name = "Kod lokalizacji odrzucone z pwt", GroupName = "Issue")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string WipRejectLocation
        {
            get { return Storage.GetValue<string>("Issue.WipRejectLocation", string.Empty); }
            set { Storage.SetValue("Issue.WipRejectLocation", value, this.GetDisplayName(nameof(WipRejectLocation))); }
        }

        [Display(Name = "Kod lokalizacji zwrot z pwt", GroupName = "Issue")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string WipReturnLocation
        {
            get { return Storage.GetValue<string>("Issue.WipReturnLocation", string.Empty); }
            set { Storage.SetValue("Issue.WipReturnLocation", value, this.GetDisplayName(nameof(WipReturnLocation))); }
        }

        [Display(Name = "Nazwa skryptu Mes", GroupName = "Issue")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string MesScriptName
        {
            get { return Storage.GetValue<string>("Issue.MesScriptName", string.Empty); }
            set { Storage.SetValue("Issue.MesScriptName", value, this.GetDisplayName(nameof(MesScriptName))); }
        }

        [Display(Name = "Metoda zwracająca numer partii ", GroupName = "Issue")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string GetLotMethodtName
        {
            get { return Storage.GetValue<string>("Issue.GetLotMethodtName", string.Empty); }
            set { Storage.SetValue("Issue.GetLotMethodtName", value, this.GetDisplayName(nameof(GetLotMethodtName))); }
        }

        [Display(Name = "Magazyn kontroli jakości - przyjmowanie nastawów, produktów", GroupName = "Issue")]
        [DisplayFormat(ConvertEmptyStringToNull = false)]
        public string QualityControlStore
        {
            get { return Storage.GetValue<string>("Issue.QualityControlStore", string.Empty); }
            set { Storage.SetValue("Issue.QualityControlStore", value, this.GetDisplayName(nameof(QualityControlStore))); }
        }

        [Display(Name = "Zachowanie przy braku rejestracji ilości", GroupName = "Labor")]
        public ChoiceOption NoneLaborQtyBehavior
        {
            // Read default is ChoiceOption.Ignore; this property alone forms the Labor group here.
            get { return Storage.GetValue("Labor.NoneLaborQtyBehavior", ChoiceOption.Ignore); }
            set { Storage.SetValue("Labor.NoneLaborQtyBehavior", value, this.GetDisplayName(nameof(NoneLaborQtyBehavior))); }
        }

        /// <summary>
        /// Static read-only keys without a prefix or a Display attribute, which Save never writes.
        /// Their values come only from what Storage already holds, with null, 0 or false passed as
        /// the defaults.
        /// </summary>
        public static string Specification
        {
            get { return Storage.GetValue<string>("Specification", null); }
        }

        public static string EmployeeSpecification
        {
            get { return Storage.GetValue<string>("EmployeeSpecification", null); }
        }

        public static int MaxOperationTime
        {
            get { return Storage.GetValue("MaxOperationTime", 0); }
        }

        public static bool ShowQualityControlQuestion
        {
            get { return Storage.GetValue("ShowQualityControlQuestion", false); }
        }

        public static bool AllowScrapIssue
        {
            get { return Storage.GetValue("AllowScrapIssue", false); }
        }

        public static bool DisableTimeInput
        {
            get { return Storage.GetValue("DisableTimeInput", false); }
        }

        /// <summary>
        /// The only DigitalPrint option; Save rewrites it only when a licensed module flag has that
        /// name.
        /// </summary>
        [Display(Name = "Kod procesu Malowanie", GroupName = "DigitalPrint")]
        public string DigitalPrintProcessShortcut
        {
            get { return Storage.GetValue<string>("DigitalPrint.DigitalPrintProcess", null); }
            set { Storage.SetValue("DigitalPrint.DigitalPrintProcess", value, this.GetDisplayName(nameof(DigitalPrintProcessShortcut))); }
        }

        /// <summary>
        /// Static read-only, like Specification: no setter, so nothing in this class ever writes
        /// it.
        /// </summary>
        public static string EndLotContractor
        {
            get { return Storage.GetValue<string>("EndLotContractor", null); }
        }

        public static string EndLotInPriceDef
        {
            get { return Storage.GetValue<string>("EndLotInPriceDef", null); }
        }

        [Display(Name = "Domyślny sposób rozliczania lokalizacji",GroupName = "Location")]
        public StockIssueType LocationIssueMethod
        {
            // Read default is StockIssueType.Bom. The Location group means Save rewrites it only
            // when a licensed module flag has that name, as with LocationPrefix.
            get { return Storage.GetValue("Location.LocationIssueMethod", StockIssueType.Bom); }
            set { Storage.SetValue("Location.LocationIssueMethod", value, this.GetDisplayName(nameof(LocationIssueMethod))); }
        }

        [DisplayFormat(ConvertEmptyStringToNull = false)]
        [Display(Name = "Jednostka używana przy operacjach na lokalizacji",GroupName = "Location")]
        public string LocationOperationUm
        {
            get { return Storage.GetValue<string>("Location.LocationOperationUm", null); }
            set { Storage.SetValue("Location.LocationOperationUm", value, this.GetDisplayName(nameof(LocationOperationUm))); }
        }

        [Display(Name = "Prefix kontrahenta używanego w MM do zamówienia własnego", GroupName = "Document")]
        public string MmToOrderContractorPrefix
        {
            // The Document group is not among the literals AllowedGroups adds itself. Save
            // rewrites these options only if a licensed module flag is named Document.
            get { return Storage.GetValue<string>("Document.MMToOrderContractorPrefix", null); }
            set { Storage.SetValue("Document.MMToOrderContractorPrefix", value, this.GetDisplayName(nameof(MmToOrderContractorPrefix))); }
        }

        [Display(Name = "Pozwalaj wydawanie nierozłożonych w lokalizacji", GroupName = "Document")]
        public bool AllowIssueSystemLocation
        {
            get { return Storage.GetValue("Document.AllowIssueSystemLocation", false); }
            set { Storage.SetValue("Document.AllowIssueSystemLocation", value, this.GetDisplayName(nameof(AllowIssueSystemLocation))); }
        }
        
        [Display(Name = "MM do Pwt - tolerancja %")]
        [DisplayFormat(DataFormatString = "{0:N0}")]
        public int MovePermissibleDeviation
        {
            // The Task.* options that follow carry no GroupName, so Save rewrites them regardless
            // of licensing. This one defaults to 100.
            get { return Storage.GetValue("Task.MovePermissibleDeviation", 100); }
            set { Storage.SetValue("Task.MovePermissibleDeviation", value, this.GetDisplayName(nameof(MovePermissibleDeviation))); }
        }

        [Display(Name = "RW + zamknij - blokada zużycia")]
        public ChoiceOption CloseExcessIssue
        {
            // Read default is ChoiceOption.Warning, unlike NoneLaborQtyBehavior, which defaults to
            // Ignore.
            get { return Storage.GetValue("Task.CloseExcessIssue", ChoiceOption.Warning); }
            set { Storage.SetValue("Task.CloseExcessIssue", value, this.GetDisplayName(nameof(CloseExcessIssue))); }
        }

        [Display(Name = "Przyjęcie wyrobu - generuj rozchody dla podrzędnych materiałów procesu")]
        public bool CreateMaterialIssue
        {
            // Read default is true; Save persists that true when the key has never been written.
            get { return Storage.GetValue("Task.CreateMaterialIssue", true); }
            set { Storage.SetValue("Task.CreateMaterialIssue", value, this.GetDisplayName(nameof(CreateMaterialIssue))); }
        }

        [Display(Name = "Precyzja jednostek przy rozliczaniu")]
        public int IssuePrecission
        {
            // Read default is 4.
            get { return Storage.GetValue("Task.IssuePrecission", 4); }
            set { Storage.SetValue("Task.IssuePrecission", value, this.GetDisplayName(nameof(IssuePrecission))); }
        }

        [Display(Name = "Obsługa wielu stanowisk roboczych")]
        public bool AllowMultipleWorkCenter
        {
            get { return Storage.GetValue("Task.AllowMultipleWorkCenter", false); }
            set { Storage.SetValue("Task.AllowMultipleWorkCenter", value, this.GetDisplayName(nameof(AllowMultipleWorkCenter))); }
        }

        [Display(Name = "Limit wyświetlanych wierszy")]
        [DisplayFormat(DataFormatString = "{0:N0}")]
        public int MaxRows
        {
            // Read default is 1000.
            get { return Storage.GetValue("Task.MaxRows", 1000); }
            set { Storage.SetValue("Task.MaxRows", value, this.GetDisplayName(nameof(MaxRows))); }
        }

        /// <summary>
        /// A lazy iterator, so every Contains call in Save enumerates it again from the start. It
        /// yields, in order: the group literal first, because IsForte is false; then the name of
        /// each flag GetFlags returns for AllowedModules; then "Issue" when Issue, SubIssue or
        /// SetIssue is among them. Example: Issue|SubIssue yields the first literal, the two flag
        /// names and then "Issue" again. The duplicate does not matter to Contains.
        /// </summary>
        public IEnumerable<string> AllowedGroups
        {
            get
            {
                if (!IsForte)
                    yield return "Enova";
                var modules = AllowedModules.GetFlags().ToArray();
                foreach (var m in modules)
                {
                    yield return m.ToString();
                }
                // Issue options are shared by three modules, so one group opened by any of them
                // covers the lot.
                if (modules.Contains(Modules.Issue) || modules.Contains(Modules.SubIssue) || modules.Contains(Modules.SetIssue))
                {
                    yield return "Issue";
                }
            }
        }

        /// <summary>
        /// Turns stored flag text into T. Every ';' becomes ',', leading and trailing commas are
        /// trimmed, and Enum.Parse combines the remaining comma-separated names, tolerating spaces
        /// around them. Null or empty text returns default(T), the zero value. Example:
        /// "TimeSheet;Labor;" becomes "TimeSheet,Labor" and then TimeSheet|Labor. An unknown name
        /// makes Enum.Parse throw ArgumentException to the caller.
        /// </summary>
        private static T ParseEnum<T>([NotNull]string setting) where T : struct, IConvertible
        {

            return string.IsNullOrEmpty(setting) ? default(T) : (T)Enum.Parse(typeof(T), setting.Replace(";", ",").Trim(','));
        }

        /// <summary>
        /// Delegates to Worm.Factory.ClearCaches. The values cached in this class (_allowedModules,
        /// _rcpMode, _employeeFilterFeature) are not touched; they change only as described on
        /// those fields.
        /// </summary>
        public static void ClearCache()
        {
            Worm.Factory.ClearCaches();
        }

        /// <summary>
        /// With setValues false, this only persists Storage, writing out whatever the setters have
        /// already put there. With setValues true, it first assigns each qualifying property's
        /// current value back to itself, which re-runs the setter and rewrites the key with its
        /// display name. That persists every getter default, so the effective values end up stored
        /// explicitly. Any exception is captured in the returned Result, so Save itself does not
        /// throw.
        /// </summary>
        public Result Save(bool setValues = false)
        {
            var tr = new Result();
            try
            {
                if (setValues)
                {
                    // BindingFlags.Instance excludes static properties, which is why the
                    // Setting-backed and read-only static options never pass through this loop.
                    var props = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
                    foreach (PropertyInfo prop in props)
                    {
                        DisplayAttribute att = prop.GetAttribute<DisplayAttribute>();
                        // A property needs both a public setter and a Display attribute. Derived
                        // instance properties such as RcpMode or AllowedGroups have no setter and
                        // are skipped.
                        if(prop.GetSetMethod() != null && att != null)
                        {
                            // An empty GroupName means the property is always rewritten. Example:
                            // SqlServer, with no group, is always rewritten, while LocationPrefix,
                            // in group Location, is rewritten only if AllowedGroups yields that
                            // name.
                            if (string.IsNullOrEmpty(att.GroupName) || AllowedGroups.Contains(att.GroupName))
                            {
                                // Reads and writes go through Instance, the shared object, rather
                                // than through the object Save was called on.
                                var obj = prop.GetValue(Instance, null);
                                // A null string is written as "" so every string key receives a
                                // value. Other values go back exactly as read. Example: a
                                // SessionTimeout stored as 0 reads as 2880, and 2880 is what gets
                                // stored.
                                prop.SetValue(Instance, obj == null && prop.PropertyType == typeof(string) ? "" : obj, null);
                            }
                        }
                    }
                    Storage.Save();
                }
                Storage.Save();
            }
            catch (Exception e)
            {
                // The exception object is added to the Result, which is how callers learn that
                // Save failed.
                tr.AddError(e);
            }
            return tr;
        }
    }
}
