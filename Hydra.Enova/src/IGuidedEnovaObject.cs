using System;
using System.Runtime.InteropServices;
using Worm;

namespace Hydra.Enova
{
	/// <summary>
	/// Объект Enova-и с ид
	/// </summary>
	public interface IGuidedEnovaObject : IEnovaObject 
	{
		/// <summary>
		/// Guid
		/// </summary>
		Guid Guid { get; }
		/// <summary>
		/// Соединенные приложения
		/// </summary>
		DbSet<Attachment> Attachments { get; }
	}
}
