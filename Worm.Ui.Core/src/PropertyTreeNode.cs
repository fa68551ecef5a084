/*
 * A node in a tree of a type's properties: the root wraps a type, and each child names a property
 * of its parent's type. A child's Property and Type are resolved by reflection through the parent
 * on every read, so a name that the parent's type lacks gives a null Property.
 */
using System;
using System.Reflection;

namespace Worm.Ui.Core
{
  public class PropertyTreeNode : GenericTree<PropertyTreeNode>
  {

    public NodeType NodeType { get; set; }

    readonly string _name;
    readonly Type _type;

    public PropertyTreeNode(string name)
    {
      _name = name;
      NodeType = NodeType.Class;
    }

    public PropertyTreeNode(Type type)
    {
      _type = type;
      NodeType = NodeType.Main;
    }

    public string Name
    {
      get
      {
        if (NodeType == NodeType.Main)
          return Type.Name;

        return _name;
      }
    }

    public Type Type
    {
      get
      {
        if (NodeType == NodeType.Main)
          return _type;

        return Property.PropertyType;
      }
    }

    public PropertyInfo Property
    {
      get
      {
        return ((PropertyTreeNode) Parent).Type.GetProperty(_name);
      }
    }
  }
}
