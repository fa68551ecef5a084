/*
 * Two lazily filled caches sit on CacheBase and are set up by chained calls; each setter stores a
 * delegate and returns the instance. Get first tries an optional short-circuit condition whose
 * value is returned without touching the dictionary. Otherwise Get hands the base lookup a loader
 * closure built from the LoadItem delegate. The three-type variant passes a separate TInit
 * argument to the condition and the loader, so the key only addresses the stored entry. Preload
 * and Init are read only when the dictionary is first built, so setting them after the first Get
 * or Items access has no effect until Reset.
 */
using System;
using System.Collections.Generic;

namespace Worm
{
	public sealed class Cache<TKey, TVal> : CacheBase<TKey, TVal>, ICache<TKey, TVal>, ICacheLoad<TKey, TVal>
	{
		/// <summary>
		/// contition and returnVal are set together by IfReturn and are read only in Get.
		/// </summary>
		private Func<TKey, TVal> loadItem;
		private Func<TKey, bool> contition;
		private Func<TKey, TVal> returnVal;

		public Cache(IEqualityComparer<TKey> keyComparer = null) : base(keyComparer)
		{}

		/// <summary>
		/// The action runs once, right after the dictionary is first built, and is then cleared.
		/// </summary>
		public ICache<TKey, TVal> Init(Action action)
		{
			InitFunc = action;
			return this;
		}

		public ICache<TKey, TVal> IfReturn(Func<TKey, bool> condition, Func<TKey, TVal> value)
		{
			contition = condition;
			returnVal = value;
			return this;
		}

		public ICache<TKey, TVal> Preload(Func<IDictionary<TKey, TVal>> preload)
		{
			PreloadFunc = preload;
			return this;
		}

		public ICacheLoad<TKey, TVal> LoadItem(Func<TKey, TVal> load)
		{
			loadItem = load;
			return this;
		}

		/// <summary>
		/// Each freshly loaded value is tested; a false result returns the value without storing
		/// it, so the next Get for that key loads it again.
		/// </summary>
		public ICache<TKey, TVal> StoreItemIf(Func<TVal, bool> condition)
		{
			DoStoreFunc = condition;
			return this;
		}

		public TVal Get(TKey key)
		{
			// When contition is true for the key, returnVal answers and nothing is looked up or
			// stored. Without a loadItem, a null loader is passed, so a miss returns DefaultValue.
			return contition?.Invoke(key) == true ? returnVal(key) : Get(key, loadItem == null ? (Func<TVal>)null : () => loadItem(key));
		}

		/// <summary>
		/// Used only on a miss when no LoadItem delegate was set.
		/// </summary>
		public ICache<TKey, TVal> Default(TVal value)
		{
			DefaultValue = value;
			return this;
		}
	}


	public sealed class Cache<TKey, TVal, TInit> : CacheBase<TKey, TVal>, ICache<TKey, TVal, TInit>, ICacheLoad<TKey, TVal, TInit>
	{
		private Func<TInit, TVal> loadItem;
		private Func<TInit, bool> condition;
		private Func<TInit, TVal> returnVal;

		public Cache(IEqualityComparer<TKey> keyComparer = null) : base(keyComparer)
		{}

		public ICache<TKey, TVal, TInit> IfReturn(Func<TInit, bool> condition, Func<TInit, TVal> value)
		{
			this.condition = condition;
			returnVal = value;
			return this;
		}

		public Cache<TKey, TVal, TInit> Preload(Func<IDictionary<TKey, TVal>> preload)
		{
			PreloadFunc = preload;
			return this;
		}

		public ICacheLoad<TKey, TVal, TInit> LoadItem(Func<TInit, TVal> load)
		{
			loadItem = load;
			return this;
		}

		public TVal Get(TKey key, TInit init)
		{
			// Here the condition and the loader see only init, not key; the condition is checked
			// first, so it wins even over an entry already cached under key.
			return condition?.Invoke(init) == true ? returnVal(init) : Get(key, loadItem == null ? (Func<TVal>)null : () => loadItem(init));
		}


		public ICache<TKey, TVal, TInit> StoreItemIf(Func<TVal, bool> condition)
		{
			DoStoreFunc = condition;
			return this;
		}
	}
}
