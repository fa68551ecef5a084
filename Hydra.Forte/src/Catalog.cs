/*
 * Models a self-referencing tree of records linked by parent and root ids, and loads the root,
 * parent and children lazily, caching each result. The ancestor and descendant walks are built on
 * Parent and Children. The id lists, the membership tests and the backslash path are all derived
 * from those walks. Clear resets every cache so that a reloaded object recomputes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	public abstract class Catalog<T>
		: HmObject<T>
		where T : Catalog<T>, new()
	{
		[DbField("super")]
		private int _parentId;

		[DbField("root")]
		private int _rootId;

		// Cached values
		private T _root;
		private T _parent;
		private IList<T> _children;
		private IEnumerable<int> _flattenedParentsIds;
		private IEnumerable<int> _flattenedChildrenIds;
		private string _path;

		#region Properties

		public T Root
		{
			get
			{
				if (_root != null)
				{
					return _root;
				}

				_root = new T();
				_root.Load(_rootId);
				return _root;
			}
		}

		public T Parent
		{
			get
			{
				return _parent ?? (_parent = Get(_parentId));
			}
		}

		public IList<T> Children
		{
			get
			{
				// Loads every record whose parent id equals this id; the setter lets callers
				// supply a preloaded list instead.
				return _children ?? (_children = Worm.DbObject<T>.Where(a => a._parentId == this.Id).Load());
			}

			set
			{
				_children = value;
			}
		}

		public IEnumerable<int> FlattenedParentsIds
		{
			get
			{
				return _flattenedParentsIds ?? (_flattenedParentsIds = FlattenedParents.Select(c => c.Id).ToArray());
			}
		}

		public IEnumerable<int> FlattenedChildrenIds
		{
			get
			{
				return _flattenedChildrenIds ?? (_flattenedChildrenIds = FlattenedChildren.Select(c => c.Id).ToArray());
			}
		}

		public IEnumerable<T> FlattenedChildren
		{
			get
			{
				// Yields this node first and then its descendants depth-first, loading each
				// child's Children the first time that child is visited.
				yield return (T) this;
				foreach (var c in Children.SelectMany(child => child.FlattenedChildren))
				{
					yield return c;
				}
			}
		}

		public IEnumerable<T> FlattenedParents
		{
			get
			{
				Catalog<T> catalog = this;
				while (catalog != null)
				{
					yield return (T) catalog;

					// Stops at this object's root id; otherwise the walk would continue through
					// Parent until a null parent ends it.
					if (catalog.Id == _rootId)
					{
						break;
					}

					catalog = catalog.Parent;
				}
			}
		}

		public string Path
		{
			get
			{
				if (_path == null)
				{
					var pathTokens = new StringBuilder();
					// Reversed so the tokens run from the root down; for example root A, parent B
					// and this node C give \A\B\C.
					foreach (T catalog in FlattenedParents.Reverse())
					{
						pathTokens.Append(@"\" + catalog.Shortcut);
					}
					_path = pathTokens.ToString();
				}

				return _path;
			}
		}

		#endregion

		#region Methods

		public bool IsFlattenedChildOf(T parent)
		{
			return FlattenedParentsIds.Contains(parent.Id);
		}

		public bool IsFlattenedParentOf(T child)
		{
			return FlattenedChildrenIds.Contains(child.Id);
		}

		public override void Clear()
		{
			base.Clear();
			_parent = default(T);
			_root = default(T);
			_children = null;
			_path = null;
			_flattenedParentsIds = null;
			_flattenedChildrenIds = null;
		}

		#endregion
	}
}
