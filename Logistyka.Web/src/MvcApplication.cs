/*
 * Boots the web application. Application_Start registers the error filter, the decimal binder and
 * the routes, then calls Connect. Connect points settings and caches at App_Data, sets the
 * database provider, registers the Worm modules, optionally installs them and then initialises
 * them. A failed Connect is only traced, so the site still starts. Application_End terminates the
 * factory. Install and Reinstall clear the caches and rebuild the database and modules, adding the
 * step results into one Result.
 */
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Logistyka.Web.Controllers;
using Logistyka.Web.Extensions;
using Hydra.Core;
using Hydra.Enova;
using Logistyka.Web.Models;
using Lorvirix.Priroren;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;
using Worm.Authentication;
using Worm.Features;
using Worm.Notification;
using Worm.Settings;
using Worm.Ui.Core;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Logistyka.Web
{
	// Note: For instructions on enabling IIS7 classic mode, 
	// visit http://go.microsoft.com/?LinkId=9394801

	public class MvcApplication : HttpApplication
	{
		/// <summary>
		/// Product number passed to ManufactureModule when it is registered.
		/// </summary>
		private const int ProductId = 2014;

		public static void RegisterGlobalFilters(GlobalFilterCollection filters)
		{
			filters.Add(new HandleErrorHealthMonitoringAttribute());
		}

		public static void RegisterRoutes(RouteCollection routes)
		{
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

			routes.MapRoute(
				"Default",
				"{controller}/{action}/{id}", 
				new {controller = "Home", action = "Index", id = UrlParameter.Optional});
		}

		protected void Application_Start()
		{
			AreaRegistration.RegisterAllAreas();
			ModelBinders.Binders.Add(typeof(decimal), new DecimalModelBinder());
			RegisterGlobalFilters(GlobalFilters.Filters);
			RegisterRoutes(RouteTable.Routes);
			RazorTemplateManager.Config();
			var result = Connect();
			if (result.Fail)
				Factory.OnTrace(result);
		}

		protected void Application_End()
		{
			Disconnect();
		}

		public Result Connect()
		{
			// The settings file and data folder are assigned ahead of the Settings.Instance reads
			// that follow.
			Settings.AppDataFolder = Server.MapPath("~/App_Data/");
			Settings.Storage.Path = Server.MapPath("~/App_Data/Settings.ini");
			EnovaLoader.EnovaDllPath = Settings.Instance.DllPath;
			EnovaLoader.WithExtensions = Settings.Instance.LoadExt;
			ManufactureModule.CompanyName = Settings.Instance.CompanyName;
			GlobalSettings.CommonApplicationDataFolder = Server.MapPath("~/App_Data");
			ClientCenter.Cacher.StorageFile = GlobalSettings.CommonApplicationDataFolder + "\\lcache.cxm";
			Factory.AppId = "Lorvirix MES";
			Factory.Provider = Settings.DbProvider;
			Factory.DefaultSchema = "Manufacture";
			UserBase<User>.UseSimpleHashing = true;
			Stock.IssueMethod = Settings.Instance.LocationIssueMethod;

			Result ret = new Result();
			// Local modules come first, then those allowed by the module flags in settings, then
			// the shared Worm and manufacture modules in one call.
			WormModule.RegisterModule(new LogisticModule());
			WormModule.RegisterModule(new LocationModule());
			WormModule.RegisterModule(new DeviceModule());
			WormModule.RegisterModule(new SerialModule());
			// Priroren settings are copied only when that module is licensed. Otherwise PaintScrap
			// and PaintCampaign keep their own defaults.
			if (Settings.AllowedModules.HasFlag(Logistyka.Web.Modules.Priroren))
			{
				WormModule.RegisterModule(new PrirorenModule());
				PaintScrap.ScrapLocation = Settings.Instance.PrirorenScrapLocation;
			}
			if (Settings.AllowedModules.HasFlag(Logistyka.Web.Modules.Stand))
			{
				WormModule.RegisterModule(new StandModule());
			}
			
			WormModule.RegisterModules(new AuthenticationModule(), new SettingsModule(), new NotificationModule(), new FeaturesModule(), new ManufactureModule(ProductId));

			// Installation runs only when settings ask for it, before the user-schema check and
			// InitModules, and its result is appended rather than stopping startup.
			if (Settings.Instance.InstallModules)
			{
				ret.Append(WormModule.InstallModules(true));
			}

			if (Factory.Provider.TableExists("Lorvirix.User"))
			{
				ManufactureModule.SetUserSchemaToLorvirix();
			}

			ret.Append(WormModule.InitModules());
			// The feature name is a database setting: written once the install has made its table.
			if (Settings.AllowedModules.HasFlag(Logistyka.Web.Modules.Priroren))
				PaintCampaign.ArticleGroupFeature = Settings.Instance.ArticleGroupFeature;

			if (Settings.Instance.AllowNotAcceptedLot)
			{
				LotGroup.AllowNotAccepted = true;	
			}

			// These flags are set after InitModules, so module initialisation runs before
			// transactions are switched on.
			ManufactureModule.Settings.WorkOrderIssueSetCostAfterIssue = false;
			Factory.Provider.UseTransactions = true;

			if (Settings.Instance.InitObjectEvents)
			{
				// Object event results are merged into the same Result with +.
				ret += ObjectEvents.InitObjectEvents();
			}
			
			return ret;
		}

		private static void Disconnect()
		{
			Factory.Terminate();
		}

		internal static Result Install()
		{
			Factory.ClearCaches();
			// Database creation comes first; Reinstall also uninstalls the modules before
			// installing them again.
			return Factory.Provider.CreateDatabase() + WormModule.InstallModules(true);
		}

		internal static Result Reinstall()
		{
			Factory.ClearCaches();
			return Factory.Provider.CreateDatabase() + WormModule.UninstallModules() + WormModule.InstallModules(true);
		}
	}
}
