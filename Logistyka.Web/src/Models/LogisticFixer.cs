/*
 * Migrates device and user configurations that are stored as key-value settings rows.
 * MoveConfigToUserData copies every Logistic.DeviceConfig and Logistic.UserConfig setting into
 * UserData with the owner 'Configuration', then deletes those settings, all in one new
 * transaction. MoveConfigOwnTable reads those UserData rows, pivots each named configuration's
 * keys into one row per name with the SQL templates below, and saves the rows as DeviceConfig and
 * UserConfig objects. The second method reads the table that the first one fills, so they run in
 * that order.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Mvc;
using Hydra.Core;
using Logistyka.Web.ViewModel;
using Lorvirix.Priroren;
using Worm;

using Worm.Features;
using Worm.Settings;
using Worm.Ui.Core.Reports;
using DataRow = System.Data.DataRow;
using static Worm.Ui.Core.UiHelper;

#endregion

namespace Logistyka.Web.Models
{
    public class LogisticFixer
    {

        /// <summary>
        /// {0} is a table with Key and Value columns. Each key that matches
        /// Logistic.DeviceConfig.%.Name names one configuration, and each other column is
        /// left-joined on a key built from that name. For name A, the store is read from
        /// Logistic.DeviceConfig.[A].Store and WipStoreId from the PwtStore key. Missing keys give
        /// NULL, a DefaultWorkCenter or DefaultMachine of '0' becomes NULL, and VirtualKeyboardOnly
        /// is 1 only for the exact text 'True'.
        /// </summary>
        const string DeviceConfigSettings = "SELECT N.Value [Name], CAST(ST.Value AS INT) StoreId, CAST(WST.Value AS INT) WipStoreId, SV.Value StartView, AM.Value AllowedModules," +
            "P1.Value Printer1, P2.Value Printer2, MI.Value MenuInfo, CASE WHEN DWC.Value = '0' THEN NULL ELSE CAST (DWC.Value AS INT) END DefaultWorkCenterId, WCS.Value WorkCenters," +
            " CASE WHEN DM.Value = '0' THEN NULL ELSE CAST (DM.Value AS INT) END DefaultMachineId , LA.Value LibraAddress," +
            " CAST(CASE WHEN VKE.Value = 'True' THEN 1 ELSE 0 END AS bit) VirtualKeyboardOnly, DVS.Value Devices " +
            "  FROM {0} N " +
            "    LEFT JOIN {0} ST ON ST.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].Store' " +
            "    LEFT JOIN {0} WST ON WST.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].PwtStore' " +

            "    LEFT JOIN {0} SV ON SV.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].StartView' " +
            "    LEFT JOIN {0} AM ON AM.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].AllowedModules' " +
            "    LEFT JOIN {0} P1 ON P1.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].Printer1' " +
            "    LEFT JOIN {0} P2 ON P2.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].Printer2' " +
            "    LEFT JOIN {0} MI ON MI.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].MenuInfo' " +
            "    LEFT JOIN {0} DWC ON DWC.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].DefaultWorkCenter' " +
            "    LEFT JOIN {0} WCS ON WCS.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].WorkCenters' " +
            "    LEFT JOIN {0} DM ON DM.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].DefaultMachine' " +
            "    LEFT JOIN {0} LA ON LA.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].LibraAddress' " +
            "    LEFT JOIN {0} VKE ON VKE.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].VirtualKeyboardOnly' " +
            "    LEFT JOIN {0} DVS ON DVS.[Key] = 'Logistic.DeviceConfig.[' + N.Value + '].Devices' " +
       "WHERE N.[Key] LIKE 'Logistic.DeviceConfig.%.Name'";

        /// <summary>
        /// Same pivot for user configurations, taking only StartView and AllowedModules.
        /// </summary>
        const string UserConfigSettings = "SELECT N.Value [Name],  SV.Value StartView, AM.Value AllowedModules " +
              "  FROM {0} N " +
              "    LEFT JOIN {0} SV ON SV.[Key] = 'Logistic.UserConfig.[' + N.Value + '].StartView' " +
              "    LEFT JOIN {0} AM ON AM.[Key] = 'Logistic.UserConfig.[' + N.Value + '].AllowedModules' " +

              "WHERE N.[Key] LIKE 'Logistic.UserConfig.%.Name'";

        public void MoveConfigToUserData(Result result)
        {

            // RequiresNew runs this separately from any ambient transaction. Without Complete,
            // both the insert and the delete roll back, so settings are never lost without also
            // being copied.
            using (TransactionScope tscope = Factory.Provider.CreateTransactionScope(TransactionScopeOption.RequiresNew, System.Transactions.IsolationLevel.ReadUncommitted))
            {
                string userData = Factory.Provider.ObjectName(DbObject<UserData>.Adapter.TableName);
                string settings = Factory.Provider.ObjectName(DbObject<Setting>.Adapter.TableName);

                // The insert comes before the delete in the batch; in the reverse order the rows
                // would be gone before they were copied.
                string[] del = {"INSERT INTO " + userData +" ([Owner], [Key], [Type], [Value]) " +
                "SELECT 'Configuration', [Key],  [Type], [Value] " +
                   "FROM " + settings + " WHERE [Key] Like 'Logistic.DeviceConfig.%' Or [Key] Like 'Logistic.UserConfig.%';",
                    "DELETE FROM " + settings +  " WHERE [Key] Like 'Logistic.DeviceConfig.%' Or [Key] Like 'Logistic.UserConfig.%'"};

                Factory.Provider.ExecuteBatch(del, result);
                if (result.Succeed)
                {
                    tscope.Complete();
                }
            }
            // The info message is added only when the batch succeeded, which is also the condition
            // for completing the scope.
            if (result.Succeed)
            {
                result.AddInfo("Przeniesiono konfiguracje do tabeli UserData.");
            }
             
        }

        public void MoveConfigOwnTable(Result result)
        {
            string userData = Factory.Provider.ObjectName(DbObject<UserData>.Adapter.TableName);
            using (TransactionScope tscope = Factory.Provider.CreateTransactionScope(TransactionScopeOption.RequiresNew, System.Transactions.IsolationLevel.ReadUncommitted))
            {
                // Runs only when the DeviceConfig table exists and is still empty, so a repeated
                // call does not save the configurations twice.
                if (DeviceConfig.Adapter.TableExists() && !DeviceConfig.All().Any())
                {
                    DataTable dtDeviceConfig =
                       ReportHelper.GetDataTable(string.Format(DeviceConfigSettings, userData), "Config", result, CommandBehavior.Default);
                    if (result.Succeed)
                    {
                        foreach (DataRow drConfig in dtDeviceConfig.Rows)
                        {
                            // VirtualKeyboardOnly is cast to bit in SQL and is never NULL, which
                            // Field<bool> requires. The other value columns can be NULL and are
                            // read as nullable or string.
                            var dc = new DeviceConfig(drConfig.Field<string>("Name"))
                            {
                                StoreId = drConfig.Field<int?>("StoreId"),
                                WipStoreId = drConfig.Field<int?>("WipStoreId"),
                                StartView = drConfig.Field<string>("StartView"),
                                Printer1 = drConfig.Field<string>("Printer1"),
                                Printer2 = drConfig.Field<string>("Printer2"),
                                MenuInfo = drConfig.Field<string>("MenuInfo"),
                                DefaultWorkCenterId = drConfig.Field<int?>("DefaultWorkCenterId"),
                                DefaultMachineId = drConfig.Field<int?>("DefaultMachineId"),
                                LibraAddress = drConfig.Field<string>("LibraAddress"),
                                VirtualKeyboardOnly = drConfig.Field<bool>("VirtualKeyboardOnly"),
                              _workCenters = drConfig.Field<string>("WorkCenters"),
                              AllowedModules = GetModules(drConfig.Field<string>("AllowedModules"), result),
                              Devices = GetDevices(drConfig.Field<string>("Devices"), result)
                            };
                            // Each save's Result is added to result, which is checked before the
                            // transaction is completed.
                            result += dc.Save();
                        }
                    }
                }

                // Same guard for user configurations; the table below holds user configuration
                // rows despite its variable name.
                if (UserConfig.Adapter.TableExists() && !UserConfig.All().Any())
                {
                    DataTable dtDeviceConfig =
                       ReportHelper.GetDataTable(string.Format(UserConfigSettings, userData), "Config", result, CommandBehavior.Default);
                    if (result.Succeed)
                    {
                        foreach (DataRow drConfig in dtDeviceConfig.Rows)
                        {
                            var uc = new UserConfig(drConfig.Field<string>("Name"))
                            {
                                StartView = drConfig.Field<string>("StartView"),

                                AllowedModules = GetModules(drConfig.Field<string>("AllowedModules"), result),
                            };
                            result += uc.Save();
                        }
                    }
                }

                // Device and user configuration inserts commit together or not at all.
                if (result.Succeed)
                {
                    tscope.Complete();
                }
            }
        }

        /// <summary>
        /// The stored text is turned into UTF-8 bytes and deserialized as a list of addresses, and
        /// each address becomes an unsaved Device. Empty text gives an empty set. A failure records
        /// the error in result and returns null, which is then assigned to Devices.
        /// </summary>
        private DbSet<Device> GetDevices(string serialized, Result result)
        {           
            try
            {
                return new DbSet<Device>((string.IsNullOrEmpty(serialized) ? new List<string>() : Deserialize<List<string>>(Encoding.UTF8.GetBytes(serialized))).Select(a=> new Device(a)));
            }
            catch (Exception e)
            {
                result.AddError(e);
                return null;
            }
        }

        /// <summary>
        /// Empty text or a failed read gives Modules.None; a failure also records the error in
        /// result before the commit check.
        /// </summary>
        private Modules GetModules(string serialized, Result result)
        {
            try
            {
                return string.IsNullOrEmpty(serialized) ? Modules.None : Deserialize<Modules>(Encoding.UTF8.GetBytes(serialized));
            }
            catch (Exception e)
            {
                result.AddError(e);
                return Modules.None;
            }
        }
    }
}
