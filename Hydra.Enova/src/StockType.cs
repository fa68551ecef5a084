/*
 * [Flags] counterpart of LotType: each member has the same number, up to OnlyResource at 0xFF00.
 */
using System;
namespace Hydra.Enova
{
	[Flags]
	public enum StockType
	{
		None = 0,
		Warehouse = 1,
		Reserved = 2,
		Ordered = 4,
		ReservedOrder = 0x10,
		OrderedWarehouseResource = (4 | 0x100),
		OrderedResource = (8 | 0x100),
		OnlyResource = (0x100 | 0x200 | 0x400 | 0x800 | 0x1000 | 0x2000 | 0x4000 | 0x8000),
	}
}
