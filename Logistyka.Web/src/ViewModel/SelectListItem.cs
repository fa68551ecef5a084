/*
 * Generic select-list entry holding a database object with its display text and selection flag,
 * exposing Value through both typed and untyped interfaces.
 */
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Location;
using Worm;

namespace Logistyka.Web.ViewModel
{
    public class SelectListItem<T> : ISelectListItem<T> where T : IDbObject
    {
        public SelectListItem()
        {
        }

        public SelectListItem(T value)
        {
            Value = value;
            Text = value.ToString();
        }

        #region ISelectListItem<T> Members

        public string Text { get; set; }

        public bool Selected { get; set; }

        object ISelectListItem.Value
        {
            get { return Value; }
            // Casts to T, so a value of another type throws.
            set { Value = (T)value; }
        }

        public T Value { get; set; }

        private int? _id;

        public int? Id
        {
            get
            {
                // First non-null read caches Value's Id, so later Value changes keep the old Id; a
                // null Value is retried next read.
                return _id ?? (_id = Value?.Id);
            }
            set
            {
                _id = value;
            }
        }

        #endregion
    }
}
