/*
 * Holds the dictionary shared by both cache classes. GetDict builds it on first access from the
 * optional preload result and key comparer, then runs the one-shot init action. Get looks keys up,
 * loads misses through the caller's delegate and stores them unless DoStoreFunc rejects the value.
 * Remove and Reset discard one entry or the whole dictionary.
 */
using System;
using System.Collections.Generic;

namespace Worm
{
	public abstract class CacheBase<TKey, TVal>
	{
		private readonly IEqualityComparer<TKey> _keyComparer;
		private Dictionary<TKey, TVal> _dict;

		protected Action InitFunc;
		protected Func<IDictionary<TKey, TVal>> PreloadFunc;
		protected Func<TVal, bool> DoStoreFunc;
		protected TVal DefaultValue;

		protected CacheBase(IEqualityComparer<TKey> keyComparer = null)
		{
			_keyComparer = keyComparer;
		}

		public Dictionary<TKey, TVal> Items => GetDict();

		protected TVal Get(TKey key, Func<TVal> load)
		{
			var dict = GetDict();

			if (dict.TryGetValue(key, out TVal val))
				return val;

			if (load == null)
				return DefaultValue;

			val = load();
			if(DoStoreFunc?.Invoke(val) ?? true)
				dict[key] = val;

			return val;
		}

		private Dictionary<TKey, TVal> GetDict()
		{
			if (_dict != null)
				return _dict;

			var preload = PreloadFunc?.Invoke();
			
			// A null _keyComparer gives the dictionary's default equality comparer.
			_dict = preload != null ? new Dictionary<TKey, TVal>(preload, _keyComparer) : new Dictionary<TKey, TVal>(_keyComparer);

			if (InitFunc != null)
			{
				InitFunc();
				InitFunc = null;
			}

			return _dict;
		}

		public bool Remove(TKey key)
		{
			// Before the dictionary is built there is nothing to remove, so false is returned
			// without building it.
			return _dict?.Remove(key) == true;
		}

		/// <summary>
		/// InitFunc was cleared after its first run, so a rebuild after Reset only preloads, unless
		/// Init was called again.
		/// </summary>
		public void Reset(bool withPreload)
		{
			_dict = null;
			if (withPreload)
				GetDict();
		}
	}
}
