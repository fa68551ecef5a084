namespace Hydra.Enova
{
	/// <summary>
	/// Тип операции в системе
	/// </summary>
	public enum SettlementType
	{
		/// <summary>
		/// Пришло
		/// </summary>
		Income = 10,
		/// <summary>
		/// Ушло
		/// </summary>
		Outcome = 20
	}
}
