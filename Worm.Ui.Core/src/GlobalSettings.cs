/*
 * Holds the application's folder paths in one place. The common and user data folders are built
 * lazily from a special folder plus the WinForms company and product names, and either can be
 * overridden. Templates, plugins and icons are subfolders of the common folder and are combined on
 * every read, so they follow any override.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace Worm.Ui.Core
{
  public class GlobalSettings
  {
    public static readonly string ApplicationDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

    public static readonly string LocalApplicationDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);

    public static string CommonApplicationDataFolder
    {
      get
      {
        // Computed on first read and cached; a value assigned before that, for example through
        // SetApplicationDataFolder, takes precedence.
        return _commonApplicationDataFolder ?? (_commonApplicationDataFolder = SetDataFolder(Environment.SpecialFolder.CommonApplicationData,
            Application.CompanyName,
            Application.ProductName));
      }
      set
      {
        _commonApplicationDataFolder = value;
      }
    }

    public static string UserApplicationDataFolder
    {
      get { return _userApplicationDataFolder ?? (_userApplicationDataFolder = SetDataFolder(Environment.SpecialFolder.ApplicationData,
              Application.CompanyName,
              Application.ProductName)); }
      set { _userApplicationDataFolder = value; }
    }

    public static bool IsDesign { get; set; }

    public static string TemplatesPath
    {
      get { return Path.Combine(CommonApplicationDataFolder, "Templates"); }
    }

    public static string PluginsPath
    {
      get { return Path.Combine(CommonApplicationDataFolder, "Plugins"); }
    }

    /// <summary>
    /// Read once when the class is initialised, so later changes to the current directory are not
    /// reflected here or in ReportReferencesPath.
    /// </summary>
    public static readonly string CustomControlsPath =
      Environment.CurrentDirectory;
      

    public static readonly string ReportReferencesPath =
      Environment.CurrentDirectory;

    public static string IconsPath
    {
      get { return Path.Combine(CommonApplicationDataFolder, "Icons"); }
    }

    public static string _commonApplicationDataFolder;

    public static string _userApplicationDataFolder;
    

    static string SetDataFolder(Environment.SpecialFolder folderType, string companyName, string productName)
    {
      return Path.Combine(
        Environment.GetFolderPath(folderType),
        companyName,
        productName);
    }

    /// <summary>
    /// Only the common folder is replaced; the user folder still uses the WinForms company and
    /// product names.
    /// </summary>
    public static void SetApplicationDataFolder(string companyName, string productName)
    {
      CommonApplicationDataFolder = SetDataFolder(Environment.SpecialFolder.CommonApplicationData,
          companyName, productName);
    }
  }
}
