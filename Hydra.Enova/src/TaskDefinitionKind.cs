namespace Hydra.Enova
{
	/// <summary>
	/// Вид заданий
	/// </summary>
	public enum TaskDefinitionKind
	{
		/// <summary>
		/// Undefined
		/// </summary>
		None = 0,

		/// <summary>
		/// Pracy
		/// </summary>
		Task = 1,

		/// <summary>
		/// Wydarzenie
		/// </summary>
		Event = 2,
		/// <summary>
		/// Служебные
		/// </summary>
		Service = 3,
		/// <summary>
		/// Рекрутинг
		/// </summary>
		Hire = 4
	}
}
