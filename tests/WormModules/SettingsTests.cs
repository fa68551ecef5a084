/*
 * Checks two settings stores. Setting rows in the database are keyed by an optional owner number
 * and a key, and hold typed values with enums kept by name. TextSettings reads an INI-style file
 * where "Section.Key" names a key in a section, falls back to keys outside any section, and writes
 * changes back.
 */
using System;
using System.IO;
using Worm;
using Worm.Settings;
using Xunit;

namespace Tests.WormModules
{
    public enum StoreKind { MsSql, MySql }

    [Collection("Worm")]
    public sealed class SettingsTests
    {
        [Fact]
        public void SettingValuesPerOwnerAndKeyTypedAndEnumsByName()
        {
            ModuleDatabase.Create("worm_test_mod_settings", DbObject<Setting>.Adapter);

            Assert.True(Setting.SetValue("Limit", 3).Succeed);
            Assert.True(Setting.SetValue(1, "Limit", 7).Succeed);
            Assert.True(Setting.SetValue(2, "Limit", 9).Succeed);
            // Setting owner 1 a second time updates its row. With the owner-less Limit, owners 1
            // and 2, and Store, that makes four rows in all.
            Assert.True(Setting.SetValue(1, "Limit", 8).Succeed);
            Assert.True(Setting.SetValue("Store", StoreKind.MySql).Succeed);

            Assert.Equal(3, Setting.GetValue<int>("Limit"));
            Assert.Equal(8, Setting.GetValue<int>(1, "Limit"));
            Assert.Equal(9, Setting.GetValue<int>(2, "Limit"));
            // There is no row for owner 5, so the given default of -1 comes back, not the
            // owner-less value 3.
            Assert.Equal(-1, Setting.GetValue(5, "Limit", -1));
            Assert.Equal(StoreKind.MySql, Setting.GetValue<StoreKind>("Store"));
            // The enum value is stored as its name.
            Assert.Equal("MySql", Setting.Get("Store").ValueText);
            Assert.Equal(4, DbObject<Setting>.All().Count());
        }

        [Fact]
        public void TextSettingsReadChangeAndSaveIniWithSections()
        {
            var path = Path.Combine(Path.GetTempPath(), "worm_mod_settings.ini");
            File.WriteAllText(path, "; Settings\nName = Terminal\n\n[Database]\nProviderType = MySql\nSqlServer = 127.0.0.1\nPort = 3306\n");
            var settings = new TextSettings(path);
            Assert.Equal(StoreKind.MySql, settings.GetValue("Database.ProviderType", StoreKind.MsSql));
            Assert.Equal("127.0.0.1", settings.GetValue<string>("Database.SqlServer"));
            Assert.Equal("Terminal", settings.GetValue<string>("Database.Name"));   // from outside the section
            // A key found nowhere gives the supplied default.
            Assert.Equal(25, settings.GetValue("Database.Timeout", 25));
            Assert.Equal(3306, settings.GetValue<int>("Database.Port"));

            var saved = false;
            settings.Saved += (s, e) => saved = true;
            settings.SetValue("Database.Port", 3307);
            settings.SetValue("Database.SqlUser", "worm");
            settings.Save();
            // Save raises the Saved event.
            Assert.True(saved);

            var text = File.ReadAllText(path);
            Assert.Contains("[Database]", text);
            // Keys outside any section stay above the first section header after the file is
            // rewritten.
            Assert.True(text.IndexOf("Name = Terminal", StringComparison.Ordinal) < text.IndexOf("[Database]", StringComparison.Ordinal));
            var reread = new TextSettings(path);
            Assert.Equal(3307, reread.GetValue<int>("Database.Port"));
            Assert.Equal("worm", reread.GetValue<string>("Database.SqlUser"));
            Assert.Equal(StoreKind.MySql, reread.GetValue("Database.ProviderType", StoreKind.MsSql));

            var repeated = new TextSettings();
            // Load parses text directly, without a file.
            repeated.Load("[Database]\nPort = 3306\nPort = 3307\n");
            Assert.Equal(3307, repeated.GetValue<int>("Database.Port"));   // a repeated key keeps its last value
        }
    }
}
