namespace Hydra.Enova
{
	/// <summary>
	/// Тип Платежного Журнала
	/// </summary>
	public enum PaymentEvidenceType
	{
		/// <summary>
		/// Не выбран
		/// </summary>
		NotSpecified = 0,
		/// <summary>
		/// Касса
		/// </summary>
		Cash = 1,
		/// <summary>
		/// Банк
		/// </summary>
		Bank = 2,
		/// <summary>
		/// Карта
		/// </summary>
		Card = 3
	}
}
