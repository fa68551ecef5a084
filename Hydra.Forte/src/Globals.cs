using System;
using Forte.Api;
using Hydra.Core;

namespace Hydra.Forte
{
	public enum ArticleType { Article, Set, Service, Collection }

	public enum AssociationType { Document, Ware, Cash, Any = int.MinValue }

	public enum AttachmentType { Unknown, File, Uri, Data }

	/// <remarks>
	/// Document types are more than kind of cryptic 'hm' naming convention (hm prefix is omitted)
	/// Remarks are their 'Shortcuts'. They might also differ from 'hm_def' and 'hm_row' names.
	/// </remarks>
	public enum DocCharacter
	{
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przychód wewnętrzny
		/// </summary>
		[System.ComponentModel.Description("Przychód wewnętrzny")]
		PW = 74,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przychód wewnętrzny korekta
		/// </summary>
		[System.ComponentModel.Description("Przychód wewnętrzny korekta")]
		PWK,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Rozchód wewnętrzny
		/// </summary>
		[System.ComponentModel.Description("Rozchód wewnętrzny")]
		RW,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Rozchód wewnętrzny korekta
		/// </summary>
		[System.ComponentModel.Description("Rozchód wewnętrzny korekta")]
		RWK,
		/// <remarks>hm_zlecsp</remarks>
		/// <summary>
		/// Wydanie z magazynu
		/// </summary>
		[System.ComponentModel.Description("Wydanie z magazynu")]
		WZ,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przyjęcie do magazynu korekta
		/// </summary>
		[System.ComponentModel.Description("Przyjęcie do magazynu korekta")]
		PZK = 81,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przesunięcie MM+
		/// </summary>
		[System.ComponentModel.Description("Przesunięcie MM+")]
		MMp,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przesunięcie MM+ korekta
		/// </summary>
		[System.ComponentModel.Description("Przesunięcie MM+ korekta")]
		MKp,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przesunięcie MM-
		/// </summary>
		[System.ComponentModel.Description("Przesunięcie MM-")]
		MMm,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przesunięcie MM- korekta
		/// </summary>
		[System.ComponentModel.Description("Przesunięcie MM- korekta")]
		MKm,
		/// <remarks>hm_zlecsp</remarks>
		/// <summary>
		/// Zamówienie obce
		/// </summary>
		[System.ComponentModel.Description("Zamówienie obce")]
		Zo,
		/// <remarks>hm_zlecsp</remarks>
		/// <summary>
		/// Zamówienie własne
		/// </summary>
		[System.ComponentModel.Description("Zamówienie własne")]
		Zw,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Wydanie z magazynu korekta
		/// </summary>
		[System.ComponentModel.Description("Wydanie z magazynu korekta")]
		WZK,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przyjęcie do magazynu
		/// </summary>
		[System.ComponentModel.Description("Przyjęcie do magazynu")]
		PZ,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Korekta wartości magazynu
		/// </summary>
		[System.ComponentModel.Description("Korekta wartości magazynu")]
		KWM,
		/// <remarks>hm_operat</remarks>
		/// <summary>
		/// Przecena wartości magazynu
		/// </summary>
		[System.ComponentModel.Description("Przecena wartości magazynu")]
		PWM,
		/// <remarks>hm_prod</remarks>
		/// <summary>
		/// Wydanie do produkcji
		/// </summary>
		[System.ComponentModel.Description("Wydanie do produkcji")]
		W = 129,
		/// <remarks>hm_prod</remarks>
		/// <summary>
		/// Wydanie do produkcji korekta
		/// </summary>
		[System.ComponentModel.Description("Wydanie do produkcji korekta")]
		WPK,
		/// <remarks>hm_prod</remarks>
		/// <summary>
		/// Przyjęcie z produkcji
		/// </summary>
		[System.ComponentModel.Description("Przyjęcie z produkcji")]
		PZP,
		/// <remarks>hm_prod</remarks>
		/// <summary>
		/// Przyjęcie z produkcji korekta
		/// </summary>
		[System.ComponentModel.Description("Przyjęcie z produkcji korekta")]
		PPK = 132
	}

	public enum DocumentType
	{
		Sales,
		Purchase,
		Store,
		Payment,
		SalesOrder,
		PurchaseOrder
	}

	public enum ForteMessageType { None, Error, Warning, Internal, Info, Ask }

	public interface IHmDocument : ILinedDocument
	{
		HmBase Base { get; }
		short IsBuffer { get; set; }
		bool IsCleared { get; set; }
		Transaction Transaction { get; }
		Worm.DbSet<LooseLink> Links { get; }
		int KindId { get; set; }
		int CatalogId { get; set; }
		short Marker { get; set; }
		/// <summary>
		/// Note bound to the document.
		/// </summary>
		Note Note { get; }
		/// <summary>
		/// Gets document 'guid'. Only applicable to native-wrapper (Hydra.Forte.NativeWrapper) documents.
		/// </summary>
		Guid Guid { get; }
	}

	public enum PaymentType : short { Debt = 58, Obligation = 59 };

	public enum PriceKind { Gross, Net }

	public enum PriceType { A = 1, B, C, D, Contractor, Purchase, Base = 8, CurrencyRate = 13, ContractorDiscount = 15 }

	public enum StoreType { Store = 105, Department = 108}
}
