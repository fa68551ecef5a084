/*
 * Describes a table filter: its name, the fixed values to choose from, a header for the all-values
 * choice, and a function giving each item's filter value.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Logistyka.Web.ViewModel
{
    public sealed class TableFilter<T> : ITableFilter
    {
        public TableFilter(string name, IEnumerable<string> values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; set; }
        public IEnumerable<string> Values { get; }
        public string AllValueHeader { get; set; }

        public Func<ISelectListItem, string> Value { get; set; }
    }
}
