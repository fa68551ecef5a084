/*
 * Represents a node of a configuration tree in CfgNodes, tied to its parent by ParentId and to its
 * children by a query on that same column. Parent and Children load lazily and stay in fields, so
 * one instance does not see later database changes.
 */
using System;
using Worm;

namespace Hydra.Enova
{
    [DbTable("CfgNodes", Flags = TableFlags.Versioning)]
    public class ConfigNode : DbObject<ConfigNode>
    {
        [DbField("Guid")]
        public Guid Guid { get; set; }

        [DbField("Parent")]
        public int? ParentId { get; set; }

        [DbField("Name")]
        public string Name { get; set; }

        private ConfigNode _parent;

        public ConfigNode Parent
        {
            get => _parent ?? (_parent = Get(ParentId));
            set
            {
                _parent = value;
                // Keeps ParentId in step with the assigned object; a null parent stores NullId.
                ParentId = _parent == null ? NullId : _parent.Id;
            }
        }

        private DbSet<ConfigNode> _children;

        /// <summary>
        /// Loaded once on first access; nodes added afterwards are not in the kept set.
        /// </summary>
        public DbSet<ConfigNode> Children => _children ?? (_children = Where(node => node.ParentId == Id).Load());

        public static ConfigNode Get(string name) => GetCached(cn => string.Equals(cn.Name, name, StringComparison.InvariantCultureIgnoreCase)) ?? Get(cfg => cfg.Name == name);

        /// <summary>
        /// A missing name yields a node built only in memory, with Name set, no parent and no save.
        /// </summary>
        public static ConfigNode GetOrCreate(string name)
        {
            var node = Get(name);
            if (node == null)
            {
                node = new ConfigNode { Name = name };
            }
            return node;
        }
    }
}
