namespace Hydra.Enova
{
	/// <summary>Реальный тип документа в системе</summary>
	public enum DocumentType
	{
		#region Handlowe

		/// <summary>faktura sprzedaży</summary>
		Sales = 2,
		/// <summary>korekta sprzedaży</summary>
		SalesCorrection = 3,
		/// <summary>faktura zakupu</summary>
		Purchase = 4,
		/// <summary>korekta zakupu</summary>
		PurchaseCorrection = 5,
		/// <summary>faktura wewnętrzna</summary>
		InvoiceInternal = 6,

		#endregion

		#region Magazynowe

		/// <summary>dokument PZ</summary>
		StoreIncome = 102,
		/// <summary>korekta PZ</summary>
		StoreIncomeCorrection = 103,
		/// <summary>dokument WZ</summary>
		StoreOutcome = 104,
		/// <summary>korekta WZ</summary>
		StoreOutcomeCorrection = 105,
		/// <summary>przesunięcie</summary>
		StoreShift = 106,
		/// <summary>inwentaryzacja</summary>
		StoreStocktaking = 107,
		/// <summary>dokument kompletacji</summary>
		Completion = 108,
		/// <summary>magazynowe wewnętrzne(produkcja)</summary>
		StoreInternal = 109,
		/// <summary>dokument PZO</summary>
		PackageIncome = 110,
		/// <summary>korekta PZO</summary>
		PackageIncomeCorrection = 111,
		/// <summary>dokument WZO</summary>
		PackageOutcome = 112,
		/// <summary>korekta WZO</summary>
		PackageOutcomeCorrection = 113,

		#endregion

		#region Pozostałe

		/// <summary>zamówienie sprzedaży</summary>
		SalesOrder = 302,
		/// <summary>zamówienie zakupu</summary>
		PurchaseOrder = 303,
		/// <summary>внутренний</summary>
		Internal = 304,
		/// <summary>прочие</summary>
		Other = 305,
		/// <summary>offerty sprzedaży</summary>
		SalesOffer = 306,
		/// <summary>oferty zakupu</summary>
		PurchaseOffer = 307,
		/// <summary>umowa</summary>
		Agreement = 307,
		/// <summary>aneks do umowy</summary>
		AgreementAnnex = 308,
		/// <summary>Zapytanie ofertowe o ceny sprzedaży, dok. ZO</summary>
		InquirySalesOffer = 310,
		/// <summary>Zapytanie ofertowe o ceny zakupu, dok. ZO</summary>
		InquiryPurchaseOffer = 311,
		/// <summary>zlecenie</summary>
		WorkOrder = 501,

		#endregion
	}
}
