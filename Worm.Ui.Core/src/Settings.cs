/*
 * Typed access to global application settings stored as Setting records with no owner. All records
 * load once into Dictionary on first use. Properties read and write values there by key. Save
 * persists each cached record, then asks WormUiModule to reload settings.
 */
using System.Collections.Generic;
using System.Linq;
using Worm.Core;
using Worm.Settings;

namespace Worm.Ui.Core
{
    public class Settings
    {
        private Dictionary<string, Setting> dictionary;

        public Dictionary<string, Setting> Dictionary
        {
            get { return dictionary ?? (dictionary = CreateDict()); }
            protected set { dictionary = value; }
        }

        private static Dictionary<string, Setting> CreateDict()
        {
            // ToDictionary throws if two ownerless settings share a key.
            return DbObject<Setting>.Where(s => s.OwnerId == null).Load().ToDictionary(s => s.Key, s => s);
        }

        public string AttachmentStoragePath
        {
            get { return this.Get<string>("System.AttachmentStoragePath"); }
            set { this.Set("System.AttachmentStoragePath", value); }
        }

        public string AttachmentStorageUser
        {
            get { return this.Get<string>("System.AttachmentStorageUser"); }
            set { this.Set("System.AttachmentStorageUser", value); }
        }

        public string AttachmentStoragePass
        {
            // Stored encrypted through Crypter and decrypted on every read.
            get { return Crypter.Decrypt(this.Get<string>("System.AttachmentStoragePass"), true); }
            set { this.Set("System.AttachmentStoragePass", Crypter.Encrypt(value, true)); }
        }

        public int DefaultFloatPrecision
        {
            get { return this.Get<int>("System.DefaultFloatPrecision"); }
            set { this.Set("System.DefaultFloatPrecision", value); }
        }

        public virtual Result Save()
        {
            BeforeSave();

            Result result = new Result();

            // The Save result of each cached setting is appended to one Result.
            foreach (KeyValuePair<string, Setting> pair in Dictionary)
            {
                result.Append(pair.Value.Save());
            }

            // Runs whatever the collected result holds.
            WormUiModule.ReloadSettings();

            return result;
        }

        protected void Set<T>(string key, T value)
        {
            // Indexes directly, so a key missing from the loaded records throws
            // KeyNotFoundException; the value lives only in the cached record until Save.
            this.Dictionary[key].Value = value;
        }

        protected T Get<T>(string key)
        {
            return this.Dictionary[key].GetValue<T>();
        }

        public virtual void BeforeSave()
        {
            
        }

        /// <summary>
        /// Returns an empty Result and changes nothing if the key already exists. A newly created
        /// record is saved but is not added to a Dictionary that has already been loaded.
        /// </summary>
        public Result CreateDefault<T>(string key, T value, string description)
        {
            if (Setting.Get(key) != null)
                return new Result();

            Setting setting = Setting.Create(null, key, description);
            setting.Type = typeof (T);
            setting.Value = value;
            return setting.Save();
        }
    }
}
