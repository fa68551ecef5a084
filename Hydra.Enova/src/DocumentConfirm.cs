/*
 * Three states, 0 to 2, each carrying a Polish display label in its DescriptionAttribute, readable
 * through reflection.
 */
using System.ComponentModel;

namespace Hydra.Enova
{
	/// <summary>
	/// Статус подтверждения
	/// </summary>
	public enum DocumentConfirm
	{
		[Description("Niepotwierdzony")]
		Unconfirmed = 0,
		[Description("Potwierdzony")]
		Confirmed = 1,
		[Description("Zaakceptowany")]
		Accepted = 2
	}
}
