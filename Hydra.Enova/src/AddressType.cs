/*
 * No member has value 3, so casting 3 gives an unnamed value that Enum.IsDefined rejects.
 */
namespace Hydra.Enova
{
	/// <summary>
	/// Типы адресов юр. и физ. лиц
	/// </summary>
	public enum AddressType
	{
		None = 0,

		/// <summary>
		/// Адрес основной
		/// </summary>
		Main = 1,

		/// <summary>
		/// Адрес korrespondencyjny
		/// </summary>
		Correspondence = 2,

		/// <summary>
		/// Адрес rejestrowy
		/// </summary>
		Registered = 4,

		/// <summary>
		/// Адрес zameldowania
		/// </summary>
		Home = 5,

		PfronPlenipotentiary = 6
	}
}
