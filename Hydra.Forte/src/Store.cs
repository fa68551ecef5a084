using System;
using Forte.Api;
using Worm;
using Hydra.Core;
using System.Linq;

namespace Hydra.Forte
{
	/// <summary>
	/// Represents store (warehouse actually) OR department.
	/// </summary>
	/// <remarks>
	/// The criterion in this DbObject class allows for both 'Store' and 'Department' objects to be loaded.
	/// </remarks>
	[DbTable("HM.KH", Criterion = "typ IN (105, 108)")] // kh will show initially both 'stores' and 'departments'.
	public sealed class Store : HmObject<Store>, IStore
	{
		DbSet<Store> _stores;

		#region DB FIELDS

		[DbField("nazwa")]
		public string Name { get; set; }

		[DbField("typ")]
		public StoreType Type { get; set; }

		#endregion

		public DbSet<Store> Stores
		{
			get { return _stores ?? (_stores = DbObject<Store>.WhereIn<int>(st => st.Id, LinkBase<DepartmentLink>.GetLinks(HmBase.Store, Id).Select(lk => lk.SecondId)).Load()); }
		}

		public static Store Get(string shortcut)
		{
			return Get(a => a.Shortcut == shortcut && a.Type == StoreType.Store);
		}

		public IStock GetStock(IArticle article)
		{
			return Stock.GetOrCreate(article, this);
		}
	}
}
