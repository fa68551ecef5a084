namespace Hydra.Enova
{
	/// <summary>
	/// Интерфейс контакта(кл, постав). вкл контакт и их email телефоны и тд
	/// </summary>
	public interface IContact
	{
		/// <summary>
		/// ФИО
		/// </summary>
		string Name { get; }
		/// <summary>
		/// e-mail
		/// </summary>
		string Email { get; }
		/// <summary>
		/// Телефон
		/// </summary>
		string Phone { get; }
		/// <summary>
		/// Сотовый телефон
		/// </summary>
		string CellPhone { get; }
	}
}
