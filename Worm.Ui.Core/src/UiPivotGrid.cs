/*
 * Configures a pivot grid: its fields, sub-views, totals, row-tree geometry, print options, an
 * attached chart and a list of actions. Construction sets layout and print defaults that match the
 * DefaultValue attributes, so a file that leaves them out reads back the same. SetDefaultValues
 * goes further and also switches on all totals and the grid features inherited from UiGrid. Scalar
 * settings save as XML attributes, while Chart, Fields, Actions and SubViews save as child
 * elements.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
    [System.Serializable]
    public class UiPivotGrid : UiGrid
    {
        public UiPivotGrid()
        {
            // The width list starts with a single 120 entry; it has no DefaultValue, so it is
            // always saved.
            ColumnsWidths = new List<int> { 120 };
            RowTreeWidth = 200;
            RowTreeHeight = 21;
            RowTreeOffset = 35;
            AllRowsExpanded = true;
            // The chart exists from the start, so code that reads Chart on a new grid does not get
            // null.
            Chart = new UiChart();
            // PrintColumnHeaders is already true from the UiGrid constructor; the rest match their
            // DefaultValue(true).
            PrintUnusedFilterFields
                = FixedRowHeaders
                = PrintVertLines
                = PrintHorzLines
                = PrintRowHeaders
                = PrintDataHeaders
                = PrintFilterHeaders
                = PrintColumnHeaders
                    = true;
        }

        /// <summary>
        /// Leaves the Actions element out when the list is empty.
        /// </summary>
        [XmlIgnore]
        public bool ActionsSpecified => Actions.Any();

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Możliwość edycji komórek")]
        public bool AllowCellEditing { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Pokaż podsumowania pośrednie kolumn")]
        public bool ShowColumnTotals { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Pokaż podsumowania końcowe kolumn")]
        public bool ShowColumnGrandTotals { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Pokaż podsumowania pośrednie wierszy")]
        public bool ShowRowTotals { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Pokaż podsumowania końcowe wierszy")]
        public bool ShowRowGrandTotals { get; set; }

        /// <summary>
        /// The constructor sets the three row-tree values to 200, 21 and 35, matching their
        /// DefaultValue, so unchanged values are omitted from XML.
        /// </summary>
        [XmlAttribute]
        [DefaultValue(200)]
        public int RowTreeWidth { get; set; }

        [XmlAttribute]
        [DefaultValue(21)]
        public int RowTreeHeight { get; set; }

        [XmlAttribute]
        [DefaultValue(35)]
        public int RowTreeOffset { get; set; }

        [XmlAttribute]
        [Description("Lokalizacja podsumowań wierszy")]
        public UiFieldRowTotalsLocation FieldRowTotalsLocation { get; set; }

        [XmlAttribute]
        [Description("Lokalizacja podsumowań kolumn")]
        public UiFieldColumnTotalsLocation FieldColumnTotalsLocation { get; set; }

        [XmlAttribute]
        public string Caption { get; set; }

        [XmlAttribute]
        [Description("Tryb sumowania wierszy")]
        public UiFieldUnboundExpressionMode FieldUnboundExpressionMode { get; set; }

        /// <summary>
        /// An empty filter string equals the default and is left out of saved XML.
        /// </summary>
        [XmlAttribute]
        [DefaultValue("")]
        [Description("Filtr danych")]
        public string PivotFilter { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Wszystkie wiersze rozwinięte?")]
        public bool AllRowsExpanded { get; set; }

        [XmlAttribute]
        public List<int> ColumnsWidths { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj nagłówki wierszy")]
        public bool PrintRowHeaders { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj nagłówki pól danych")]
        public bool PrintDataHeaders { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj nagłówki filtrów")]
        public bool PrintFilterHeaders { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        [Description("Drukuj nagłówki na każdej stronie")]
        public bool PrintHeadersOnEveryPage { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj linie poziome")]
        public bool PrintHorzLines { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj linie pionowe")]
        public bool PrintVertLines { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Drukuj nagłówki nieużywanych filtrów")]
        public bool PrintUnusedFilterFields { get; set; }

        public UiChart Chart { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        [Description("Zablokuj pozycję nagłówków wierszy")]
        public bool FixedRowHeaders { get; set; }

        [XmlAttribute]
        [DefaultValue(FilterInteractionMode.Neutral)]
        [Description("Wzajemna zależność filtrów")]
        public FilterInteractionMode FilterInteractionMode { get; set; }

        /// <summary>
        /// Overrides the abstract UiGrid list with one that starts empty, so DefaultView and
        /// SubViewsSpecified work on a new grid.
        /// </summary>
        public override List<UiGridView> SubViews { get; set; } = new List<UiGridView>();

        public List<Field> Fields = new List<Field>();

        public List<UiAction> Actions = new List<UiAction>();

        public override void SetDefaultValues()
        {
            // After the base enables export, printing and filter adding, this turns on the four
            // totals and resets the print and header flags to true in case they were cleared. The
            // totals have DefaultValue(false), so they are saved from now on.
            base.SetDefaultValues();

            ShowRowTotals
                = ShowRowGrandTotals
                    = ShowColumnTotals
                        = ShowColumnGrandTotals
                            = PrintRowHeaders
                                = PrintDataHeaders
                                    = PrintFilterHeaders
                                        = PrintColumnHeaders
                                            = PrintHorzLines
                                                = PrintVertLines
                                                    = PrintUnusedFilterFields
                                                        = FixedRowHeaders
                                                            = true;
        }
    }
}
