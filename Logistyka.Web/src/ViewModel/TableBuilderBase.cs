/*
 * Turns a sequence of items into a table of header, body and footer cells described by column
 * definitions. Hidden columns are left out of headers, widths and footers, but each row still
 * keeps them as hidden cells. Columns are grouped by their Row number, so one item can span
 * several visual rows. Widths are filled in on the shared column objects before any cell is
 * created.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Logistyka.Web.ViewModel
{
    public abstract class TableBuilderBase<T> : IHtmlElementBuilder
    {
        private readonly Column<T>[] _columns;
        private readonly Func<T, object> _valueField;

        public abstract IElement Build(string name, IEnumerable availValues, string selectorName = null);
        public string HtmlClass { get; set; }
        public bool IsReadOnly { get; set; }
        public Func<T, string> RowClass { get; set; }
        public Func<object> SelectedValue { get; set; }
        public ITableFilter Filter { get; set; }
        public string Title { get; set; }

        public TableBuilderBase(Func<T, object> valueField, params Column<T>[] columns)
        {
            _valueField = valueField;
            _columns = columns;
        }

        /// <summary>
        /// Every row gets its value from the value field, its selected state, its optional class
        /// and filter value, and one sub-row per column group.
        /// </summary>
        protected TT Build<TT>(string name, IEnumerable<T> availValues, bool allowMulti = false, string selectorName = null)
            where TT : Table, new()
        {
            var table = new TT { Name = name, Class = HtmlClass, AllowMulti = allowMulti, SelectorName = selectorName, IsReadOnly = IsReadOnly, Filter = Filter, Title = Title };
            var columns = _columns.Where(c => !c.IsHidden).ToArray();
            // This changes the Column objects in place, so later builds with the same columns see
            // the filled-in widths.
            RecalcWidths(columns);
            // Called once per build, not once per row.
            var selectedValue = SelectedValue?.Invoke();
            foreach (var g in columns.GroupBy(c => c.Row))
            {
                table.Headers.Add(g.Select(c => CreateCell(c, c.Header)));
            }
            // The values are materialised once because they are enumerated for the rows and again
            // for the footers.
            var values = availValues as T[] ?? availValues.ToArray();
            foreach (var availValue in values)
            {
                // This is null when T does not implement ISelectListItem.
                var listItem = availValue as ISelectListItem;
                var rowValue = _valueField(availValue);
                var row = new Row
                {
                    Selected = listItem?.Selected ?? (SelectedValue == null ? (bool?)null : rowValue?.Equals(selectedValue)),
                    Class = RowClass?.Invoke(availValue),
                    Rows = _columns.GroupBy(c => c.Row).Select(cg =>
                    {
                        var r = new Row();
                        r.Cells = cg.Where(c => !c.IsHidden).Select(c => CreateCell(c, c.Property(availValue)));
                        r.HiddenCells = cg.Where(c => c.IsHidden).Select(c => CreateCell(c, c.Property(availValue)));
                        r.Value = rowValue;
                        return r;
                    })
                };
                // The filter receives the list item, which may be null.
                if (Filter != null)
                {
                    row.FilterValue = Filter.Value(listItem);
                }
                table.Rows.Add(row);
            }
            // Footers appear only when there is at least one row and some visible column asks for
            // a summary.
            if (values.Any() && columns.Any(c => c.Summary != ColumnSummary.None))
            {
                foreach (var g in columns.GroupBy(c => c.Row))
                {
                    table.Footers.Add(g.Select(c => CreateCell(c, GetFooterValue(values, c))));
                }
            }
            return table;
        }

        /// <summary>
        /// Sum goes through the generic object path, since column values are typed as object. Count
        /// is the number of rows, and any other summary gives null.
        /// </summary>
        private static object GetFooterValue(IEnumerable<T> availValues, Column<T> c)
        {
            switch (c.Summary)
            {
                case ColumnSummary.Sum:
                    return CustomAggregateFunctions.Sum<T, object>(availValues, av => c.Property(av));
                case ColumnSummary.Count:
                    return availValues.Count();
            }
            return null;
        }
        /// <summary>
        /// A width of 0 produces an empty style, so the browser sizes the cell.
        /// </summary>
        private static Cell CreateCell(Column<T> column, object value)
        {
            return new Cell
            {
                Binding = column.Binding,
                Class = column.HtmlClass,
                Value = value,
                Style = column.Width > 0 ? $"width: {column.Width}%" : "",
                ColSpan = column.ColSpan,
                AllowInput = column.AllowInput,
            };
        }

        /// <summary>
        /// Within each row group, columns without a width share what is left of 100%, using integer
        /// division. For example, widths 30, 0 and 0 become 30, 35 and 35, while three unset
        /// columns get 33 each. A group already at 100, or with no unset columns, is left alone.
        /// </summary>
        private static void RecalcWidths(IEnumerable<Column<T>> columns)
        {
            foreach (var cg in columns.GroupBy(c => c.Row))
            {
                var sumWidth = cg.Sum(c => c.Width);
                var noWidthCount = cg.Count(c => c.Width == 0);
                if (sumWidth == 100 || noWidthCount == 0)
                {
                    continue;
                }

                var noWidth = (100 - sumWidth) / noWidthCount;
                foreach (var column in cg)
                {
                    column.Width = column.Width > 0 ? column.Width : noWidth;
                }
            }
        }
    }
}
