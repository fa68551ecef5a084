/*
 * Sums a column's values for table footers when the value type is known only at runtime, alongside
 * typed overloads that pass straight to Enumerable.Sum. The generic version adds each pair of
 * values through a compiled expression, so it works for any runtime type that has an addition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Logistyka.Web.ViewModel
{
    public static class CustomAggregateFunctions
    {
        /// <summary>
        /// The constants use each value's runtime type, because with TValue as object there is no
        /// static + to call. For example, boxed 2 and 3 become two int constants, add to 5, and are
        /// converted back to object. Each addition compiles a fresh delegate, and a single value is
        /// returned without being added.
        /// </summary>
        public static TValue Sum<T, TValue>(IEnumerable<T> source, Func<T, TValue> selector)
        {
            // Null values are skipped, as Enumerable.Sum does; no value at all gives default(TValue).
            return source.Select(selector).Where(v => v != null).DefaultIfEmpty().Aggregate((t1, t2) => // (a, b) => a + b
            {
                return Expression.Lambda<Func<TValue>>(
                    Expression.Convert(
                        Expression.Add(
                            Expression.Constant(t1, t1.GetType()),
                            Expression.Constant(t2, t2.GetType())),
                            typeof(TValue))).Compile()();
            });
        }
        /// <summary>
        /// When a caller's selector returns one of these types, the compiler prefers these
        /// overloads over the generic one because their parameter types are more specific.
        /// Enumerable.Sum on int and long is checked, so overflow throws OverflowException.
        /// </summary>
        public static decimal? Sum<TSource>(IEnumerable<TSource> source, Func<TSource, decimal?> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static decimal Sum<TSource>(IEnumerable<TSource> source, Func<TSource, decimal> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static double? Sum<TSource>(IEnumerable<TSource> source, Func<TSource, double?> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static double Sum<TSource>(IEnumerable<TSource> source, Func<TSource, double> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static float? Sum<TSource>(IEnumerable<TSource> source, Func<TSource, float?> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static float Sum<TSource>(IEnumerable<TSource> source, Func<TSource, float> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static int? Sum<TSource>(IEnumerable<TSource> source, Func<TSource, int?> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static int Sum<TSource>(IEnumerable<TSource> source, Func<TSource, int> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static long? Sum<TSource>(IEnumerable<TSource> source, Func<TSource, long?> selector) => System.Linq.Enumerable.Sum(source, selector);
        public static long Sum<TSource>(IEnumerable<TSource> source, Func<TSource, long> selector) => System.Linq.Enumerable.Sum(source, selector);
    }
}
