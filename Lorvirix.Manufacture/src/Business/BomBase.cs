/*
 * Common part of the source BOMs (BOM) and of their copies in work order lines (WorkOrderBOM):
 * product, batch size and item lines.
 */
using System.Collections.Generic;
using System.Linq;
using Worm;

namespace Lorvirix.Manufacture.Business
{
    public abstract class BomBase<T> : ManufactureObject<T>, IBOM where T : BomBase<T>, new()
    {
        private Item _item;
        protected DbSet<BOMLine> _lines;

        [DbField(50)]
        public string Shortcut { get; set; }

        [DbField]
        public int ItemId { get; set; }

        [DbField(18, 4)]
        public decimal BatchSize { get; set; } = 1;

        public Item Item
        {
            get => _item ?? (_item = DbObject<Item>.Get(ItemId));
            set { ItemId = value?.Id ?? ZeroId; _item = value; }
        }

        public DbSet<BOMLine> Lines => _lines ?? (_lines = LoadLines());

        IEnumerable<BOMLine> IBOM.Lines => Lines;

        /// <summary>
        /// The item lines (inputs and outputs) in their order.
        /// </summary>
        public IEnumerable<BOMLine> ItemLines => Lines.Where(l => l.ItemId != ZeroId).OrderBy(l => l.LineNr);

        /// <summary>
        /// The line of the product that the BOM gives.
        /// </summary>
        public BOMLine OutputLine => ItemLines.FirstOrDefault(l => l.Output);

        protected abstract DbSet<BOMLine> LoadLines();

        protected abstract void SetOwner(BOMLine line);

        /// <summary>
        /// Adds a line of the item with the quantity per batch; the unit comes from the item and
        /// the store from the BOM's other lines of that direction. It is saved with the BOM.
        /// </summary>
        public BOMLine AddLine(Item item, decimal quantity, bool input, bool output)
        {
            var line = new BOMLine
            {
                Item = item,
                Quantity = quantity,
                Input = input,
                Output = output,
                Um = item?.Um,
                LineNr = Lines.Any() ? Lines.Max(l => l.LineNr) + 1 : 1,
                StoreId = Lines.FirstOrDefault(l => l.Input == input && l.StoreId != ZeroId)?.StoreId ?? ZeroId
            };
            Lines.Add(line);
            return line;
        }

        protected override void OnAfterSave(Result result)
        {
            base.OnAfterSave(result);
            if (_lines == null)
                return;
            foreach (var line in _lines)
            {
                SetOwner(line);
                result.Append(line.Save());
            }
        }

        public override void Clear()
        {
            base.Clear();
            _item = null;
            _lines = null;
        }

        public override string ToString()
        {
            return Shortcut;
        }
    }
}
