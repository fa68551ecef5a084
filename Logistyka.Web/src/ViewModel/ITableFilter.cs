/*
 * Table filter with a name, its string values and an all-values header; Value maps a list item to
 * a string.
 */
using System;
using System.Collections.Generic;

namespace Logistyka.Web.ViewModel
{
    public interface ITableFilter
    {
        Func<ISelectListItem, string> Value { get; set; }
        string Name { get; }
        IEnumerable<string> Values { get; }
        string AllValueHeader { get; set; }
    }
}
