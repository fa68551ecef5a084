/*
 * Base for trees whose node type derives from this class, so Children and the visitor see the
 * concrete type. Traverse walks depth-first, visiting each node before its children, with the root
 * at depth 0.
 */
using System;
using System.Collections.Generic;

namespace Worm.Ui.Core
{
  public class GenericTree<T> where T : GenericTree<T>
  {
    public List<T> Children;
    protected GenericTree<T> Parent;

    public GenericTree()
    {
      Children = new List<T>();
    }

    public virtual void AddChild(T newChild)
    {
      newChild.Parent = this;
      Children.Add(newChild);
    }

    public void Traverse(Action<int, T> visitor)
    {
      Traverse(0, visitor);
    }

    protected virtual void Traverse(int depth, Action<int, T> visitor)
    {
      visitor(depth, (T)this);
      foreach (var child in Children)
      {
        child.Traverse(depth + 1, visitor);
      }
    }
  }
}
