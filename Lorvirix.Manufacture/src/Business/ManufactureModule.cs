/*
 * The manufacturing module: its tables, its settings, the licence company and the licence check.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Authentication;

namespace Lorvirix.Manufacture.Business
{
    public class ManufactureModule : WormModule
    {
        public const string LorvirixUserTable = "Lorvirix.User";

        public ManufactureModule(int productId)
        {
            ProductId = productId;
            Session.ProductId = productId;
        }

        public int ProductId { get; }

        public static ManufactureSettings Settings { get; } = new ManufactureSettings();

        /// <summary>
        /// Name, tax number and ERP shortcut of the company that holds the licence.
        /// </summary>
        public static string CompanyName { get; set; }

        public static string CompanyVatReg { get; set; }

        public static string ForeignId { get; set; }

        /// <summary>
        /// Checks the product's licence key. No key scheme is known for the product, so no key can
        /// be verified: every key, empty or not, is refused.
        /// </summary>
        public static Result CheckLicence(string product, bool trial, Func<string> licenceKey)
        {
            var result = new Result();
            var key = licenceKey?.Invoke();
            return result.AddError(string.IsNullOrWhiteSpace(key)
                ? $"Brak klucza licencji produktu {product}; schemat kluczy licencji nie jest znany, więc żaden klucz (także pusty) nie jest przyjmowany."
                : $"Klucz licencji produktu {product} odrzucony: schemat kluczy licencji nie jest znany, więc żaden klucz nie może zostać zweryfikowany.");
        }

        /// <summary>
        /// Maps the users to the table of the Lorvirix schema (Lorvirix.User), where the other
        /// Lorvirix programs keep them, instead of the module's own schema.
        /// </summary>
        public static void SetUserSchemaToLorvirix()
        {
            TableAdapter adapter = DbObject<User>.Adapter;
            // The adapter keeps the table name it worked out with the default schema it was
            // worked out for; both are set so that the name stands.
            var flags = BindingFlags.Instance | BindingFlags.NonPublic;
            var name = typeof(TableAdapter).GetField("_tableName", flags);
            var schema = typeof(TableAdapter).GetField("_tableNameSchema", flags);
            if (name == null || schema == null)
                throw new WormException("Nie można zmienić tabeli użytkowników na " + LorvirixUserTable);
            name.SetValue(adapter, LorvirixUserTable);
            schema.SetValue(adapter, Factory.DefaultSchema);
            adapter.InsertQuery = null;
            adapter.UpdateQuery = null;
            adapter.SelectQuery = null;
        }

        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DbObject<User>.Adapter;
                yield return DbObject<Employee>.Adapter;
                yield return DbObject<EmployeeShift>.Adapter;
                yield return DbObject<Item>.Adapter;
                yield return DbObject<BOM>.Adapter;
                yield return DbObject<WorkOrderType>.Adapter;
                yield return DbObject<WorkOrderCustomState>.Adapter;
                yield return DbObject<WorkOrder>.Adapter;
                yield return DbObject<WorkOrderLine>.Adapter;
                yield return DbObject<WorkOrderBOM>.Adapter;
                yield return DbObject<BOMLine>.Adapter;
                yield return DbObject<WorkCenter>.Adapter;
                yield return DbObject<Machine>.Adapter;
                yield return DbObject<Process>.Adapter;
                yield return DbObject<Norm>.Adapter;
                yield return DbObject<ProcessFeatureDef>.Adapter;
                yield return DbObject<RoutingLine>.Adapter;
                yield return DbObject<Schedule>.Adapter;
                yield return DbObject<WorkOrderLabor>.Adapter;
                yield return DbObject<EmployeeLabor>.Adapter;
                yield return DbObject<TimeSheet>.Adapter;
                yield return DbObject<EmployeeTimeSheet>.Adapter;
                yield return DbObject<Event>.Adapter;
                yield return DbObject<LaborEvent>.Adapter;
                yield return DbObject<ScrapLine>.Adapter;
                yield return DbObject<ScrapLabor>.Adapter;
                yield return DbObject<WorkOrderIssue>.Adapter;
                yield return DbObject<LotIssue>.Adapter;
                yield return DbObject<HMDocument>.Adapter;
                yield return DbObject<HmDocumentLine>.Adapter;
                yield return DbObject<HMDocumentLot>.Adapter;
                yield return DbObject<Package>.Adapter;
                yield return DbObject<PackageItem>.Adapter;
                yield return DbObject<PackageRead>.Adapter;
                yield return DbObject<PackageIssue>.Adapter;
                yield return DbObject<Link>.Adapter;
                yield return DbObject<WorkOrderPurchase>.Adapter;
                yield return DbObject<MasterPurchase>.Adapter;
            }
        }
    }
}
