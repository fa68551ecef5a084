/*
 * Registers the report tables with the framework and holds the provider types that DataSource
 * searches by name. Each new module instance replaces this static list.
 */
using System;
using System.Collections.Generic;

namespace Worm.Ui.Core.Reports
{
    public class ReportDataModule : WormModule
    {
        public static IEnumerable<Type> ProviderTypes;

        public ReportDataModule(IEnumerable<Type> providers)
        {
            ProviderTypes = providers;
        }

        public override IEnumerable<TableAdapter> RegisteredAdapters
        {
            get
            {
                yield return DataSource.Adapter;
                yield return DataSet.Adapter;
                yield return DataSetParameter.Adapter;
            }
        }

        protected override Result Init()
        {
            // Constructing an instance forces the static initialization of DataSource and its
            // generic base before base.Init runs.
            _ = new DataSource();

            return base.Init();
        }
    }
}
