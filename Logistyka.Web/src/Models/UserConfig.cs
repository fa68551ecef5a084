/*
 * Holds per-user configuration keyed by login name, kept in a static cache that ignores case and
 * is emptied whenever any UserConfig changes. Current looks up the logged-in user's config;
 * DeviceConfig consults it when per-user modules are on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Worm;
using Worm.Authentication;

namespace Logistyka.Web.Models
{
    [DbTable("Logistic.UserConfig", Flags = TableFlags.CacheAll)]
    public sealed class UserConfig : Configuration<UserConfig>
    {
        public UserConfig()
        {
            //Metoda używana przez Worm do tworzenia instancji obiektu
        }

        public UserConfig(string name)
            : base(name)
        {
            //Konstruktor używany w innych miejscach do tworzenia instancji obiektu
        }

        /// <summary>
        /// Konfiguracja zalogowanego użytkownika
        /// </summary>
        public static UserConfig Current
        {
            get
            {
                var user = Worm.Authentication.Session.LoggedUser;
                // Null when nobody is logged in.
                return user == null ? null : Get(user.LoginName);
            }
        }

        /// <summary>
        /// Preloads every UserConfig by name; blank names map to null through the IfReturn rule.
        /// </summary>
        private static readonly ICache<string, UserConfig> _configCache = new Cache<string, UserConfig>(StringComparer.OrdinalIgnoreCase)
            .Init(() =>
            {
                DbObject<UserConfig>.Adapter.ObjectChanged += (sender, args) => _configCache.Reset(false);
            })
            .IfReturn(String.IsNullOrWhiteSpace, config => null)
            .Preload(() => DbObject<UserConfig>.All().Load().ToDictionary(c => c.Name, c => c));

        public static UserConfig Get(string name)
        {
            return _configCache.Get(name);
        }

        /// <summary>
        /// Pobierz konfiguracje użytkowników
        /// </summary>
        public static IEnumerable<UserConfig> LoadAll()
        {
            // Enumerates every config held in the cache.
            return _configCache.Items.Select(i => i.Value);
        }

    }
}
