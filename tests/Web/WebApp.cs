using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Web.Hosting;
using System.Web.Security;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Lorvirix.Priroren;
using Tests.Hydra;
using Worm;
using Worm.Authentication;
using Worm.Features;
using Worm.Notification;
using Worm.Provider;
using Worm.Settings;
using Xunit;
using User = Lorvirix.Manufacture.Business.User;
using Employee = Lorvirix.Manufacture.Business.Employee;
using Process = System.Diagnostics.Process;

namespace Tests.Web
{
    /// <summary>
    /// The web app started as the README starts it: a copy of its folder served by the own host
    /// (stubs/WebHost) on 127.0.0.1, over a database of its own that its start installs. The test
    /// process works on the same database with the app's table names and modules, and the ERP's
    /// data is written through the Soneta stand-in (tests/Hydra/Erp.cs). The licence check refuses
    /// every key, so a test begins behind the log-on page: SignIn gives a user the forms ticket
    /// that a log-on gives, made with the app's machine key.
    /// </summary>
    public sealed class WebApp : IDisposable
    {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
        private readonly Process _host;
        private readonly CookieContainer _cookies = new CookieContainer();
        private readonly HttpClient _client;
        private readonly SessionCredential _erpCredential = EnovaLoader.DefaultCredential;
        private readonly DbProvider _previousProvider;

        public string Folder { get; }
        public Uri Address { get; }

        /// <summary>The address of the last page, after redirects.</summary>
        public Uri LastUri { get; private set; }

        public WebApp(string database, int port, string settings = "")
        {
            Folder = Path.Combine(Path.GetTempPath(), "logistyka-" + database);
            Address = new Uri($"http://127.0.0.1:{port}/");
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            var app = Path.Combine(Root, "Logistyka.Web");
            foreach (var dir in new[] { "bin", "Views", "App_Data" })
                Copy(Path.Combine(app, dir), Path.Combine(Folder, dir));
            File.Copy(Path.Combine(app, "Global.asax"), Path.Combine(Folder, "Global.asax"));
            File.Copy(Path.Combine(app, "web.config"), Path.Combine(Folder, "web.config"));
            File.Copy(Path.Combine(Root, "stubs/WebHost/bin/Debug/net48/WebHost.exe"), Path.Combine(Folder, "bin/WebHost.exe"), true);
            var ini = Path.Combine(Folder, "App_Data/Settings.ini");
            File.WriteAllText(ini, File.ReadAllText(ini).Replace("SqlDatabase = logistyka", "SqlDatabase = " + database));
            SetSettings("[Enova]\nCompany = " + database + "\n" + settings);

            var provider = new MySqlProvider("127.0.0.1", database, "worm", "worm");
            provider.DropDatabase();
            var info = new ProcessStartInfo("mono", $"bin/WebHost.exe {port} .")
            {
                WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _host = Process.Start(info);
            _host.OutputDataReceived += (s, e) => { };
            _host.ErrorDataReceived += (s, e) => { };
            _host.BeginOutputReadLine();
            _host.BeginErrorReadLine();
            _client = new HttpClient(new HttpClientHandler { CookieContainer = _cookies }) { BaseAddress = Address, Timeout = TimeSpan.FromMinutes(5) };
            // the first request starts the application (install of its modules), then the pages are compiled
            for (var i = 0; ; i++)
            {
                try
                {
                    Get("Account/LogOn");
                    break;
                }
                catch (HttpRequestException) when (i < 60)
                {
                    System.Threading.Thread.Sleep(500);
                }
                catch
                {
                    if (!_host.HasExited)
                        _host.Kill();
                    throw;
                }
            }

            // the test process on the same tables as the app
            _previousProvider = Factory.Provider;
            Factory.ChangeProvider(provider);
            Factory.ClearCaches();
            Factory.DefaultSchema = "Manufacture";
            var modules = new WormModule[]
            {
                new Logistyka.Web.Models.LogisticModule(), new LocationModule(), new Logistyka.Web.DeviceModule(), new SerialModule(),
                new PrirorenModule(), new StandModule(), new AuthenticationModule(), new SettingsModule(), new NotificationModule(),
                new FeaturesModule(), new ManufactureModule(2014)
            };
            foreach (var adapter in modules.SelectMany(m => m.RegisteredAdapters))
                adapter.Provider = provider;
            foreach (var table in new WormModule[] { new PrirorenModule(), new StandModule() }.SelectMany(m => m.RegisteredAdapters))
                table.CreateTable();
            DbObject<UserRole>.Adapter.OnObjectChanged(OperationType.Modify, 0);
            // features cached from other test databases, keyed by ids only
            foreach (var cache in new[] { typeof(Feature).GetField("__cache", BindingFlags.NonPublic | BindingFlags.Static), typeof(FeatureDef).GetField("__typeDefsCache", BindingFlags.NonPublic | BindingFlags.Static) })
                ((System.Collections.IDictionary)cache.GetValue(null)).Clear();
            EnovaLoader.SetConnection(database, "Administrator", "");
            EnovaLoader.Load();
            Erp.Seed();
        }

        /// <summary>
        /// Writes lines ("[Section]" then "Key = value" lines) into the app's Settings.ini, each
        /// under its section; the app reads them at its next start (Settings/RestartApp).
        /// </summary>
        public void SetSettings(string settings)
        {
            var ini = Path.Combine(Folder, "App_Data/Settings.ini");
            var text = File.ReadAllText(ini);
            foreach (var section in settings.Split('[').Where(p => p.Contains(']')))
            {
                var header = "[" + section.Substring(0, section.IndexOf(']') + 1);
                var lines = section.Substring(section.IndexOf(']') + 1).Trim('\n');
                foreach (var key in lines.Split('\n').Where(l => l.Contains('=')).Select(l => l.Split('=')[0].Trim()))
                    text = System.Text.RegularExpressions.Regex.Replace(text, "(?m)^" + key + " *=.*\n?", "");
                text = text.Contains(header) ? text.Replace(header, header + "\n" + lines) : text + "\n" + header + "\n" + lines + "\n";
            }
            File.WriteAllText(ini, text);
        }

        /// <summary>
        /// Settings/RestartApp. Mono's in-process session store, disposed with the domain while
        /// this request still holds its lock, may answer it with an error page; the app serves
        /// again on the next request.
        /// </summary>
        public void Restart()
        {
            try
            {
                Get("Settings/RestartApp");
            }
            catch (InvalidOperationException e) when (e.Message.Contains("Failed to acquire lock"))
            {
            }
        }

        /// <summary>
        /// A production user, with all rights (a system role) or none, working in the ERP as
        /// its operator Administrator.
        /// </summary>
        public User CreateUser(string login, Employee employee = null, bool withRights = true)
        {
            var user = new User { LoginName = login, Password = login + "!", Operator = Operator.Get(o => o.Name == "Administrator"), Employee = employee };
            var saved = user.Save();
            Assert.True(saved.Succeed, saved.ToString());
            if (withRights)
            {
                var role = Role.Get("Administratorzy") ?? new Role("Administratorzy") { IsSystem = true };
                if (role.IsNew)
                    Assert.True(role.Save().Succeed);
                Assert.True(user.AddRole(role).Succeed);
            }
            return user;
        }

        /// <summary>
        /// The forms ticket of a log-on of the user (with the employee, in the Employee mode), made
        /// in a domain of the app's folder so that it has the app's machine key.
        /// </summary>
        public void SignIn(User user, Employee employee = null)
        {
            var minter = Path.Combine(Folder + "-ticket");
            Directory.CreateDirectory(Path.Combine(minter, "bin"));
            File.Copy(typeof(WebApp).Assembly.Location, Path.Combine(minter, "bin", Path.GetFileName(typeof(WebApp).Assembly.Location)), true);
            File.Copy(Path.Combine(Folder, "web.config"), Path.Combine(minter, "web.config"), true);
            var ticket = (Ticket)ApplicationHost.CreateApplicationHost(typeof(Ticket), "/", minter);
            var userData = employee != null ? employee.Id + "," + employee.EmployeeName : string.Empty;
            _cookies.Add(Address, new Cookie(ticket.CookieName(), ticket.Make(user.LoginName, userData)));
        }

        public string Get(string path)
        {
            return Read(_client.GetAsync(path).GetAwaiter().GetResult());
        }

        /// <summary>A form post: names and values in turn.</summary>
        public string Post(string path, params string[] namesAndValues)
        {
            var fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(namesAndValues[i], namesAndValues[i + 1]));
            return Read(_client.PostAsync(path, new FormUrlEncodedContent(fields)).GetAwaiter().GetResult());
        }

        private string Read(HttpResponseMessage response)
        {
            LastUri = response.RequestMessage.RequestUri;
            var body = response.Content.ReadAsStringAsync().Result;
            if (response.StatusCode == HttpStatusCode.InternalServerError)
                throw new InvalidOperationException(LastUri + ": " + body);
            return WebUtility.HtmlDecode(body);
        }

        public void Dispose()
        {
            _client.Dispose();
            if (!_host.HasExited)
                _host.Kill();
            _host.WaitForExit();
            Factory.DefaultSchema = null;
            EnovaLoader.DefaultCredential = _erpCredential;
            if (_previousProvider != null)
                Factory.ChangeProvider(_previousProvider);
            Factory.ClearCaches();
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }
    }

    /// <summary>Makes forms tickets in a domain of the app's configuration.</summary>
    public sealed class Ticket : MarshalByRefObject
    {
        public string CookieName()
        {
            return FormsAuthentication.FormsCookieName;
        }

        public string Make(string login, string userData)
        {
            return FormsAuthentication.Encrypt(new FormsAuthenticationTicket(2, login, DateTime.Now, DateTime.Now.AddHours(1), false, userData));
        }
    }
}
