namespace Hydra.Enova
{
	/// <summary>
	/// Типы менеджеров
	/// </summary>
	public enum ManagerType
	{
		/// <summary>
		/// Основной менеджер
		/// </summary>
		Main = 0,
		/// <summary>
		/// Заместитель менеджера
		/// </summary>
		Deputy = 1
	}
}
