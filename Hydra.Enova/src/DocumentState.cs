using System;
using System.ComponentModel;

namespace Hydra.Enova
{
	/// <summary>
	/// Состояния документа
	/// </summary>
	public enum DocumentState
	{
		/// <summary>
		/// Bufor
		/// </summary>
		[Description("Bufor")]
		Buffer = 0,
		/// <summary>
		/// Zatwierdzony
		/// </summary>
		[Description("Zatwierdzony")]
		Approved = 1,
		/// <summary>
		/// Zablokowany
		/// </summary>
		[Description("Zablokowany")]
		Locked = 2,
		/// <summary>
		/// Anulowany
		/// </summary>
		[Description("Anulowany")]
		Canceled = 3,
		[Description("W realizacji")]
		InProcess = 4
	}
}
