/*
 * Base for grid controls, holding print and export switches, page setup and a list of named
 * sub-views, one of which can be flagged as the default. Derived grids supply the SubViews
 * storage. The Specified properties tell XmlSerializer to skip empty sub-views and a default page
 * setup. SetDefaultValues is a separate step from construction that turns the user-facing features
 * on.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public abstract class UiGrid : UiControl
    {
        public PageSetup PageSetup = new PageSetup();

        protected UiGrid()
        {
            // These four match their DefaultValue(true), so a saved file that omits them reads
            // back as true.
            PrintParameters = PrintColumnsFilters = PrintReportName = PrintColumnHeaders = true;
        }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Możliwość eksportu do excela")]
        public bool AllowExportToExcel { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Możliwość dodawania filtórw")]
        public bool AllowFilterAdding { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Możliwość wydruku")]
        public bool AllowPrint { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Możliwość zapisu podwidoków")]
        public bool AllowSubViews { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj nagłowki kolumn")]
        public bool PrintColumnHeaders { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj nazwę raportu")]
        public bool PrintReportName { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj parametry")]
        public bool PrintParameters { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj filtry kolumn")]
        public bool PrintColumnsFilters { get; set; }

        [XmlAttribute]
        [Description("Adnotacja wydruku")]
        public string PrintAnnotation { get; set; }

        /// <summary>
        /// XmlSerializer reads a public bool named after a member plus Specified to decide whether
        /// to write that member; here PageSetup is written only when IsDefault reports false.
        /// </summary>
        [XmlIgnore]
        public bool PageSetupSpecified => !PageSetup.IsDefault();

        [XmlIgnore]
        public bool SubViewsSpecified => SubViews?.Any() ?? false;

        [XmlIgnore]
        public UiGridView DefaultView
        {
            get => SubViews?.FirstOrDefault(gv => gv.IsDefault);
            // Clears IsDefault on every sub-view, then sets it on the first one whose Name equals
            // value's Name; a name with no match leaves none flagged.
            set
            {
                SubViews?.ForEach(v => v.IsDefault = false);
                var v2 = SubViews?.FirstOrDefault(v => v.Name == value?.Name);
                if (v2 != null)
                    v2.IsDefault = true;
            }
        }

        public abstract List<UiGridView> SubViews { get; set; }

        public override void SetDefaultValues()
        {
            // Runs the base defaults first. Three of the four flags set here have
            // DefaultValue(false), so after this call they appear in saved XML.
            base.SetDefaultValues();
            PrintColumnHeaders
                = AllowPrint
                = AllowFilterAdding
                = AllowExportToExcel
                    = true;
        }
    }
}
