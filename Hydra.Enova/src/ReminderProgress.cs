/*
 * Five codes, 0 to 4, kept explicit so each state keeps its number; Rejected is the highest, 4.
 */
using System;
namespace Hydra.Enova
{
	/// <summary>
	/// Статусы напоминаний
	/// </summary>
	public enum ReminderProgress
	{
		/// <summary>
		/// Устаревшее
		/// </summary>
		Obsolete = 0,
		/// <summary>
		/// Активно
		/// </summary>
		Active = 1,
		/// <summary>
		/// Oczekująca
		/// </summary>
		Awaiting = 2,
		/// <summary>
		/// Zakończony
		/// </summary>
		Finished = 3,
		Rejected = 4
	}
}
