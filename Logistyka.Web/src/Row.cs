/*
 * Holds one row as a list of columns that starts empty.
 */
using System.Collections.Generic;
using Logistyka.Web.ViewModel;

namespace Logistyka.Web {
    public class Row {
        public List<Column> Columns = new List<Column>();
    }
}
