/*
 * Attribute that carries a database field name for the member it marks.
 */
using System;

namespace Worm
{
	public sealed class DbFieldAlias : Attribute
	{
		internal readonly string FieldName;

		public DbFieldAlias(string fieldName)
		{
			FieldName = fieldName;
		}
	}
}
