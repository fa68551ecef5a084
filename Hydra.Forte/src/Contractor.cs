/*
 * Maps a contractor row and joins related records to it: addresses and contact by contact guid, an
 * element by element guid, and dimensions by the object's own guid. It also reaches payments,
 * attachments, native features and a discount price. Each related value is loaded on first access
 * and kept in a field for the life of the instance. Kind, catalog and marker come from the
 * dimensions, or zero when there are none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Hydra.Core;
using Worm;
using Worm.Attachments;
using Worm.Features;

namespace Hydra.Forte
{
	[DbTable("SSCommon.StContractors")]
	public class Contractor
		: StObject<Contractor>, IContractor, IAttachable, INativeFeatures
	{
		#region Fields
		[DbField("Name")]
		public string Name { get; set; }

		[DbField("NIP")]
		public string VatRegNo { get; set; }

		[DbField("ContactGuid")]
		internal Guid ContactGuid;

		[DbField("MainElement")]
		internal Guid ElementGuid;

		[DbField("LimitFlag")]
		private bool _hasLimit;

		[DbField("LimitAmount")]
		private double _limitAmount;

		[DbField("LimitCurrency")]
		private string _limitCurrency;

		// Cached values
		private DbSet<Payment> _settlements;
		private ContractorDimensions _dimensions;
		private DbSet<StAddress> _addresses;
		private StAddress _defaultAddress;
		private StElement _element;
		private StContact _contact;
		private DbSet<Attachment> _attachments;
		private ForteFeatureSet _nativeFeatures;
		#endregion

		#region Properties
		public bool HasLimit
		{
			get { return _hasLimit; }
			set { _hasLimit = value; }
		}

		public CurrencyValue Limit
		{
			// Amount and currency name sit in separate columns; this pairs them into one value and
			// splits them apart again on set.
			get { return new CurrencyValue((decimal) _limitAmount, _limitCurrency); }
			set
			{
				_limitAmount = (double) value.Amount;
				_limitCurrency = value.Currency.Name;
			}
		}

		public int KindId
		{
			get { return Dimensions == null ? 0 : Dimensions.KindElement.ElementId; }
		}

		public int CatalogId
		{
			// The catalog id is parsed from the catalog element's shortcut text, so a non-numeric
			// shortcut makes Convert.ToInt32 throw a FormatException.
			get { return Convert.ToInt32(Dimensions == null ? "0" : Dimensions.CatalogElement.Shortcut); }
		}

		public short Marker
		{
			get { return Convert.ToInt16(Dimensions == null ? "0" : Dimensions.MarkerElement.Shortcut); }
		}

		public DbSet<Payment> Settlements
		{
			get { return _settlements ?? (_settlements = Payment.Load(this)); }
		}

		private ContractorDimensions Dimensions
		{
			get { return _dimensions ?? (_dimensions = ContractorDimensions.Get(Guid)); }
		}

		private static IEnumerable<CurrencyValue> GroupSettlements(IEnumerable<Payment> settlements)
		{
			// Produces one total per currency; for example, payments of 100 PLN, -30 PLN and 50
			// EUR give 70 PLN and 50 EUR.
			return settlements.GroupBy(s => s.Currency).Select(cur => new CurrencyValue(cur.Sum(s => s.Value), cur.Key));
		}

		public IEnumerable<CurrencyValue> Saldo
		{
			get { return GroupSettlements(Settlements); }
		}

		public IEnumerable<CurrencyValue> OverduedReceivables
		{
			get
			{
				// Payments whose term is now or earlier are counted; the time is read once so that
				// every comparison uses the same instant.
				var thresholdDate = DateTime.Now;
				return GroupSettlements(Settlements.Where(s => s.Term <= thresholdDate));
			}
		}

		public IEnumerable<IAddress> Addresses
		{
			get
			{
				return _addresses ??
					   (_addresses =
						Worm.DbObject<StAddress>.Where(a => a.ContactGuid == this.ContactGuid).Load());
			}
		}

		/// <summary>
		/// Matches the contact's address row that has the fixed name, trying the cached lookup
		/// before GetOrCreate, and keeps the result for later reads.
		/// </summary>
		public IAddress DefaultAddress
		{
			get
			{
				// NOTE: Comarch stores billing address under a special name
				return _defaultAddress ??
						(_defaultAddress = Worm.DbObject<StAddress>.GetCached(ad => ad.ContactGuid == this.ContactGuid && ad.Name == "adres domyślny") ??
											Worm.DbObject<StAddress>.GetOrCreate(ad => ad.ContactGuid == this.ContactGuid && ad.Name == "adres domyślny"));
			}
		}

		public StElement Element
		{
			get { return _element ?? (_element = StElement.Get(ElementGuid)); }
		}

		public int? FinanceId
		{
			get
			{
				// Returns null when there is no element, or when its IdFK attribute is missing or
				// is not an integer.
				if (Element == null)
				{
					return null;
				}
				int id;
				if (!int.TryParse(Element.GetAttributeValue("IdFK"), out id))
				{
					return null;
				}
				return id;
			}
		}

		public StContact Contact
		{
			get
			{
				return _contact ?? (_contact = Worm.DbObject<StContact>.Get(c => c.Guid == this.ContactGuid));
			}
		}

		public DbSet<Attachment> Attachments
		{
			get { return _attachments ?? (_attachments = Attachment.Load(this)); }
		}

		public IFeatureSet NativeFeatures
		{
			get { return _nativeFeatures ?? (_nativeFeatures = new ForteFeatureSet(this, Adapter.ObjectType)); }
		}

		public decimal DiscountPercent
		{
			get { return Convert.ToDecimal(this.Discount.NetValue); }
		}

		private Price _discount;

		public Price Discount
		{
			// Falls back to an empty Price when no discount is found, so DiscountPercent reads
			// that empty price's NetValue instead of hitting a null reference.
			get { return _discount ?? (_discount = Price.GetDiscount(this) ?? new Price()); }
		}
		#endregion
	}
}
