/*
 * Interfaces of the keyed lazy caches (Cache<TKey, TVal> and Cache<TKey, TVal, TInit>): a cache is
 * set up fluently (Init, IfReturn, Preload, LoadItem, StoreItemIf, Default) and then asked with Get.
 * LoadItem hands back the ICacheLoad form, which adds StoreItemIf.
 */
using System;
using System.Collections.Generic;

namespace Worm
{
	public interface ICache<TKey, TVal>
	{
		Dictionary<TKey, TVal> Items { get; }

		ICache<TKey, TVal> Init(Action action);

		ICache<TKey, TVal> IfReturn(Func<TKey, bool> condition, Func<TKey, TVal> value);

		ICache<TKey, TVal> Preload(Func<IDictionary<TKey, TVal>> preload);

		ICacheLoad<TKey, TVal> LoadItem(Func<TKey, TVal> load);

		ICache<TKey, TVal> Default(TVal value);

		TVal Get(TKey key);

		bool Remove(TKey key);

		void Reset(bool withPreload);
	}

	public interface ICacheLoad<TKey, TVal> : ICache<TKey, TVal>
	{
		ICache<TKey, TVal> StoreItemIf(Func<TVal, bool> condition);
	}

	public interface ICache<TKey, TVal, TInit>
	{
		Dictionary<TKey, TVal> Items { get; }

		ICache<TKey, TVal, TInit> IfReturn(Func<TInit, bool> condition, Func<TInit, TVal> value);

		ICacheLoad<TKey, TVal, TInit> LoadItem(Func<TInit, TVal> load);

		TVal Get(TKey key, TInit init);

		bool Remove(TKey key);

		void Reset(bool withPreload);
	}

	public interface ICacheLoad<TKey, TVal, TInit> : ICache<TKey, TVal, TInit>
	{
		ICache<TKey, TVal, TInit> StoreItemIf(Func<TVal, bool> condition);
	}
}
