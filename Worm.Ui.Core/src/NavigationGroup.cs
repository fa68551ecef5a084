/*
 * Navigation menu groups, stored as MenuGroup rows of the shared template table. A group owns
 * NavigationItem children that are loaded by its Id. Saving a group saves it first and then pushes
 * its Id into the children.
 */
using System.Linq;

namespace Worm.Ui.Core
{
    /// <summary>
    /// Grupa menu nawigacji z pozycjami (NavigationItem)
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Name}")]
    [InvisibleInBusinessObjectList]
    [DbTable(nameof(UserTemplate), "Type IN (3)")]
    public sealed class NavigationGroup : UserTemplateBase<NavigationGroup>
    {
        private DbSet<NavigationItem> _children;

        public NavigationGroup()
        {
            Type = TemplateType.MenuGroup;
            ContentText = "";
        }

        /// <summary>
        /// A new group has no Id yet, so it starts with an empty set instead of querying children.
        /// </summary>
        public DbSet<NavigationItem> Children =>
            _children ?? (_children = IsNew ? new DbSet<NavigationItem>() : new DbSet<NavigationItem>(NavigationItem.LoadAll(Id)));

        public static NavigationGroup GetOrCreate(string name)
        {
            return LoadAll(TemplateType.MenuGroup).FirstOrDefault(g => g.Name == name) ?? new NavigationGroup {Name = name};
        }

        public override Result Save()
        {
            // The base save runs first, so a new group has its Id before the children are linked.
            // If the save fails, or Children was never read, no child is touched.
            var result = base.Save();
            if (result.Fail || _children == null)
                return result;
            // Only children whose ParentId differs are reassigned. For a new group this links
            // every added item.
            foreach (var child in _children.Where(c => c.ParentId != Id))
                child.ParentId = Id;
            return result.Append(_children.Save());
        }
    }
}
