using System;

namespace Worm
{
	/// <summary>
	/// Specjalny atrybut podkreślający, że wskazywane pole jest kluczem obcym do wskazywanego pola INNEGO typu DbObject
	/// </summary>
	public sealed class DbForeignKeyAttribute : Attribute
	{
		public readonly string ForeignKey;
		public readonly string ForeignId;
		public readonly Type ForeignType;

		public DbForeignKeyAttribute(string foreignKey) : this(foreignKey, null, null)
		{}

		public DbForeignKeyAttribute(string foreignKey, Type foreignType) : this(foreignKey, null, foreignType)
		{}

		public DbForeignKeyAttribute(string foreignKey, string foreignId = "Id", Type foreignType = null)
		{
			ForeignKey = foreignKey;
			ForeignId = foreignId;
			ForeignType = foreignType;
		}

		public DbForeignKeyAttribute(Type foreignType) : this(null, null, foreignType)
		{}
	}
}
