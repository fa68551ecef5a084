/*
 * Sets up the UI layer. The constructor registers the authentication, settings, features,
 * revision, event, product, template, report-data, attachment, notification and messenger modules,
 * and keeps the provider types in a static property. Install writes default settings before base
 * installation. Init copies the attachment storage path from settings before base initialization.
 * Settings is a lazily created static instance that ReloadSettings discards.
 */
using System;
using System.Collections.Generic;
using Worm.Attachments;
using Worm.Authentication;
using Worm.Features;
using Worm.Notification;
using Worm.Revisions;
using Worm.Scripting;
using Worm.Ui.Core.Modules;
using Worm.Ui.Core.Reports;
using Worm.Settings;
using Settings = Worm.Ui.Core.Settings;


namespace Worm.Ui.Core
{
	public class WormUiModule : WormModule
	{
        /// <summary>
        /// Static, so each new module instance replaces the provider list for the whole process.
        /// </summary>
        public static IEnumerable<Type> AvaliableProviders { get; set; }
        private static Settings _settings;

        public static Settings Settings
	    {
            get { return _settings ?? (_settings = new Settings()); }
	    }


        public WormUiModule(IEnumerable<string> assemblyNames, IEnumerable<Type> reportProviders, IEnumerable<Type> providers)
        {
            // The assembly names go to TemplateModule and the report provider types to
            // ReportDataModule; the other submodules take no constructor arguments except the flag
            // passed to AuthenticationModule.
            RegisterModules(new WormModule[]
            {
                new AuthenticationModule(true),
                new SettingsModule(),
                new FeaturesModule(),
                new RevisionModule(),
                new EventModule(),
                new ProductModule(),
                new TemplateModule(assemblyNames),
                new ReportDataModule(reportProviders),
                new AttachmentModule(),
                new NotificationModule(),
                new MessengerModule()
            });
            AvaliableProviders = providers;
        }
        public override IEnumerable<TableAdapter> RegisteredAdapters
		{
			get
			{
				// An iterator: the two adapters are produced each time the property is enumerated.
				yield return ApplicationLog.Adapter;
                yield return Compilate.Adapter;
			}
		}

        public override Result Install()
        {
            var result = new Result();
            // Defaults are created before base.Install. Errors go into result without stopping
            // installation.
            CreateDefaulutSettings(result);

            // Drops the cached Settings used while creating defaults, so the next read builds a
            // new instance.
            ReloadSettings();
            result += base.Install();
            return result;
        }

        private static Result CreateSetting<T>(string key, T value, string description)
        {
            return Settings.CreateDefault(key, value, description);
        }

        private void CreateDefaulutSettings(Result result)
        {
            // Attachment path, login and password default to empty strings, and float precision
            // defaults to 2.
            result.Append(CreateSetting("System.AttachmentStoragePath", "", "Katalog załączników"));
            result.Append(CreateSetting("System.AttachmentStorageUser", "", "Login załączników"));
            result.Append(CreateSetting("System.AttachmentStoragePass", "", "Pass załączników"));
            result.Append(CreateSetting("System.DefaultFloatPrecision", 2, "Domyślna precyzja pól zmiennoprzecinkowych"));

        }

        protected override Result Init()
        {
            // Runs before base.Init, so the attachment storage path comes from settings before the
            // base module initializes.
            Attachment.StoragePath = Settings.AttachmentStoragePath;
            return base.Init();
        }

        public static void ReloadSettings()
        {
            _settings = null;
        }
    }
}
