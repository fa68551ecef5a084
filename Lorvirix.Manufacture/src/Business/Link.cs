/*
 * Powiązanie of two business objects (their kinds and ids), e.g. a master purchase with the
 * document lines that issue it, a work order line with its stands.
 */
using Worm;

namespace Lorvirix.Manufacture.Business
{
    [DbTable("Link")]
    public class Link : ManufactureObject<Link>
    {
        [DbField]
        public BusinessObject BusinessObjectParent { get; set; }

        [DbField]
        public BusinessObject BusinessObjectChild { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int ParentId { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int ChildId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public double? Quantity { get; set; }

        [DbField(255)]
        public string Description { get; set; }

        /// <summary>
        /// Saves the link of the parent object with the child object.
        /// </summary>
        public static Result CreateLink(BusinessObject parentKind, BusinessObject childKind, int parentId, int childId, double? quantity, string description)
        {
            var link = new Link
            {
                BusinessObjectParent = parentKind,
                BusinessObjectChild = childKind,
                ParentId = parentId,
                ChildId = childId,
                Quantity = quantity,
                Description = description
            };
            var result = link.Save();
            result.Data = link;
            return result;
        }

        protected override void OnBeforeSave(Result result)
        {
            base.OnBeforeSave(result);
            if (ParentId == ZeroId || ChildId == ZeroId)
                result.AddError("Powiązanie musi wskazywać oba obiekty.");
        }
    }

    /// <summary>
    /// The links of a parent type with a child type, with their objects.
    /// </summary>
    [DbTable("Link")]
    public class Link<TParent, TChild> : DbObject<Link<TParent, TChild>>
        where TParent : DbObject<TParent>, new()
        where TChild : DbObject<TChild>, new()
    {
        private TParent _parent;
        private TChild _child;

        [DbField]
        public BusinessObject BusinessObjectParent { get; set; }

        [DbField]
        public BusinessObject BusinessObjectChild { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int ParentId { get; set; }

        [DbField(FieldFlags.Indexed)]
        public int ChildId { get; set; }

        [DbField(FieldFlags.Nullable)]
        public double? Quantity { get; set; }

        public TParent Parent => _parent ?? (_parent = DbObject<TParent>.Get(ParentId));

        public TChild Child => _child ?? (_child = DbObject<TChild>.Get(ChildId));

        public override void Clear()
        {
            base.Clear();
            _parent = null;
            _child = null;
        }
    }
}
