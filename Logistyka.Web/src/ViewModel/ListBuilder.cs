/*
 * Builds a choose-list table from the shared table logic, fixing once at construction whether
 * several rows may be selected.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Logistyka.Web.ViewModel
{
    public sealed class ListBuilder<T> : TableBuilderBase<T>
    {
        private readonly bool _allowMulti;

        public ListBuilder(Func<T, object> valueField, bool allowMulti, params Column<T>[] columns) : base(valueField, columns)
        {
            _allowMulti = allowMulti;
        }

        public override IElement Build(string name, IEnumerable availValues, string selectorName = null)
        {
            // The values must be a sequence of T; any other sequence is passed on as null.
            return Build<ChooseList>(name, availValues as IEnumerable<T>, _allowMulti, selectorName);
        }
    }
}
