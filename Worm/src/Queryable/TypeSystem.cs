/*
 * Finds the element type of a sequence type, used when creating queries whose type is only known
 * at runtime. It looks for IEnumerable<X> among array element types, generic arguments,
 * implemented interfaces, and then base types in turn. A type with no such interface is returned
 * as it is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Worm.Queryable
{
	internal static class TypeSystem
	{
		internal static Type GetElementType(Type seqType)
		{
			var ienum = FindIEnumerable(seqType);
			// For example, IQueryable<Order> gives Order, while int gives int.
			return (ienum != null) ? ienum.GetGenericArguments()[0] : seqType;
		}

		private static Type FindIEnumerable(Type seqType)
		{
			while (true)
			{
				// Excluding string keeps it from being treated as a sequence of char.
				if (seqType == null || seqType == typeof(string))
				{
					return null;
				}

				if (seqType.IsArray)
				{
					return typeof(IEnumerable<>).MakeGenericType(seqType.GetElementType());
				}

				if (seqType.IsGenericType)
				{
					foreach (Type arg in seqType.GetGenericArguments())
					{
						Type ienum = typeof(IEnumerable<>).MakeGenericType(arg);
						// For example, with List<Order> the argument is Order, and
						// IEnumerable<Order> is assignable from List<Order>, so it is returned.
						if (ienum.IsAssignableFrom(seqType))
						{
							return ienum;
						}
					}
				}

				var interfaces = seqType.GetInterfaces();
				if (interfaces != null && interfaces.Length > 0)
				{
					// Each interface is searched recursively, and the first match wins.
					foreach (Type iface in interfaces.Select(FindIEnumerable).Where(ienum => ienum != null))
					{
						return iface;
					}
				}

				// The walk stops at object, or at a type with no base type.
				if (seqType.BaseType == null || seqType.BaseType == typeof(object))
				{
					return null;
				}

				seqType = seqType.BaseType;
			}
		}
	}
}
