/*
 * Provides list types for view models: a list of typed values whose indexer reads and writes each
 * item's converted value, a generic list of items, and a sub-item list that prints its entries
 * comma-joined.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Ui.Core;

namespace Logistyka.Web.ViewModel
{
    public class LotItemList : TypedValueList<TypedValue>
    {
        /// <summary>
        /// Hides the base indexer: an index above the last position reads as null and a write there
        /// is ignored.
        /// </summary>
        public new object this[int index]
        {
            get => index > (Count - 1) ? null : base[index].Value;
            set
            {
                if (index > (Count - 1)) return;
                base[index].Value = value;
            }
        }
    }

    public class TypedValueList<T> : List<T>, ITypedValueList where T : IItem
    {
    }

    public sealed class SubList<T> : List<T>, ISubList
        where T : ISubItem
    {
        public SubList() { }
        public SubList(IEnumerable<T> enumerable)
        {
            AddRange(enumerable);
        }

        public override string ToString()
        {
            // An empty list prints the fixed text "Brak" instead of an empty string.
            if (this.Any() == false) return "Brak";

            return string.Join(",", this.Select(it => it.ToString()));
        }
    }
}
