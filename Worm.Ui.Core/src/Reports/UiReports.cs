using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Raport: element kontenera raportu z filtrami parametrów
    /// </summary>
    [Serializable]
    public class UiBaseReport : UiControl
    {
        private List<UiFilter> _parameterFilters;

        public UiBaseReport()
        {
            Type = UiElementType.Report;
        }

        /// <summary>
        /// Filtry będące parametrami raportu
        /// </summary>
        public List<UiFilter> ParameterFilters
        {
            get
            {
                _parameterFilters = _parameterFilters ?? new List<UiFilter>();
                foreach (var filter in _parameterFilters)
                    filter.IsReport = true;
                return _parameterFilters;
            }
            set { _parameterFilters = value; }
        }
    }

    /// <summary>
    /// Raport oparty na zestawach danych (DataSet)
    /// </summary>
    [Serializable]
    public class UiQuerableReport : UiBaseReport, IQuerableReport
    {
        private List<UiQuery> _queries;
        private List<string> _dataSetsNames;

        public List<UiQuery> Queries
        {
            get { return _queries ?? (_queries = new List<UiQuery>()); }
            set { _queries = value; }
        }

        public List<string> DataSetsNames
        {
            get { return _dataSetsNames ?? (_dataSetsNames = new List<string>()); }
            set { _dataSetsNames = value; }
        }
    }

    /// <summary>
    /// Wydruk z układem XtraReport (REPX) dla zestawów danych
    /// </summary>
    [Serializable]
    public class UiPrintReport : UiQuerableReport
    {
        public UiPrintReport()
        {
            Type = UiElementType.PrintReport;
        }

        /// <summary>
        /// Układ wydruku (REPX)
        /// </summary>
        [XmlElement]
        public string LayoutData { get; set; }
    }

    /// <summary>
    /// Wydruk obiektu (etykieta, dokument) z układem XtraReport
    /// </summary>
    [Serializable]
    public class UiDbObjectReport : UiBaseReport
    {
        public UiDbObjectReport()
        {
            Type = UiElementType.DbObjectReport;
        }

        [XmlElement]
        public string LayoutData { get; set; }
    }

    /// <summary>
    /// Raport tabeli przestawnej
    /// </summary>
    [Serializable]
    public class UiPivotReport : UiQuerableReport
    {
        public UiPivotReport()
        {
            Type = UiElementType.PivotReport;
        }

    }

    /// <summary>
    /// Raport tabelaryczny z wydrukami wierszy
    /// </summary>
    [Serializable]
    public class UiGridReport : UiQuerableReport
    {
        private UiContainer _prints;

        public UiGridReport()
        {
            Type = UiElementType.GridReport;
        }


        /// <summary>
        /// Kontener wydruków raportu
        /// </summary>
        public UiContainer Prints
        {
            get { return _prints ?? (_prints = new UiContainer {ContainerType = UiContainerType.Print}); }
            set { _prints = value; }
        }
    }

    /// <summary>
    /// Raport wskaźnika (gauge)
    /// </summary>
    [Serializable]
    public class UiGaugeReport : UiQuerableReport
    {
        public UiGaugeReport()
        {
            Type = UiElementType.GaugeReport;
        }

    }
}
