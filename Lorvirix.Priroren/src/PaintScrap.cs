/*
 * Records a quantity of scrap from a paint campaign against a lot, tagged with a PaintScrapType
 * and optionally linked to a paint line and an issue. The lot and line are loaded from their ids
 * on first access and cached, and QtyM2 converts the piece count through the lot's own unit
 * conversion. MoveToUsable moves lot quantity into the location whose code is held in the static
 * ScrapLocation, which must be set before the call.
 */
#nullable enable
using System;
using Hydra.Core;
using Hydra.Enova;
using Lorvirix.Manufacture.Business;
using Lorvirix.Manufacture.Business.Schedules;
using Worm;
using Worm.Core;
using Worm.Features;
using Lorvirix.Manufacture.Location;
using Stock = Lorvirix.Manufacture.Location.Stock;

namespace Lorvirix.Priroren
{
	public class PaintScrap : PaintItemBase<PaintScrap>
	{
		/// <summary>
		/// Shared by all instances; MoveToUsable returns an error while it is null or empty.
		/// </summary>
		public static string ScrapLocation;

		private LotGroup _lot;
		private PaintLine _paintLine;

		[DbField(FieldFlags.Required)]
		public int LotId { get; set; }

		[DbField(FieldFlags.Required)]
		public PaintScrapType Type { get; set; }

		[DbField(FieldFlags.Required)]
		public int Quantity { get; set; }

		[DbField(FieldFlags.Nullable)]
		public int? LineId { get; set; }

		[DbField(FieldFlags.Nullable)]
		public int? IssueId { get; set; }

		public PaintScrap()
		{
		}

		public PaintScrap(PaintCampaign campaign, LotGroup lot, PaintScrapType type, int quantity)
			: base(campaign)
		{
			Lot = lot;
			Type = type;
			Quantity = quantity;
		}

		public LotGroup Lot
		{
			get
			{
				return _lot ?? (_lot = DbObject<LotGroup>.Get(LotId));
			}
			set
			{
				_lot = value;
				// Clearing the lot stores ZeroId, while clearing Line stores NullId because LineId
				// is nullable.
				LotId = _lot == null ? DbObject.ZeroId : _lot.Id;
			}
		}

		public double QtyM2
		{
			get
			{
				// A missing or unsaved lot gives 0 square metres.
				if (Lot == null || Lot.IsNew)
					return 0d;
				return Lot.CalcQuantity(Quantity, "szt", "m2");
			}
		}

		public PaintLine Line
		{
			get
			{
				return _paintLine ?? (_paintLine = DbObject<PaintLine>.Get(LineId));
			}
			set
			{
				_paintLine = value;
				LineId = _paintLine == null ? DbObject.NullId : _paintLine.Id;
			}
		}

		public static Result MoveToUsable(LotGroup lot, int quantity, Stock stock)
		{
			var result = new Result();
			var locationCode = ScrapLocation;
			if (string.IsNullOrEmpty(locationCode))
				return result.AddError("Nie ustawiono kodu lokalizacji 'Odpad Priroren' (PrirorenScrapLocation)");

			var scrapLocation = Lorvirix.Manufacture.Location.Location.Get(locationCode);
			if (scrapLocation == null)
				return result.AddError("Nie znaleziono lokalizacji o kodzie='" + locationCode + "'");

			// A new stock record is passed as a null source location; otherwise the stock's own
			// location is the source.
			return Lorvirix.Manufacture.Location.Location.Move(stock.IsNew ? null : stock.Location, scrapLocation, lot, quantity, null, null, null);
		}
	}

	[Flags]
	public enum PaintScrapType
	{
		Load = 1,
		Unload = 2,
		Usable = 4,
		/// <summary>
		/// Equals Load | Usable, so a flag test for Load or Usable also matches this value.
		/// </summary>
		LoadUsable = 5,
		// The web app's names: loading scrap and usable (ERP) scrap are the kinds PaintLine counts
		// as Load and LoadUsable; painting scrap is booked on unloading.
		Loading = Load,
		Enova = LoadUsable,
		Painting = Unload,
		Cutting = 8,
		Internal = 16,
	}
}
