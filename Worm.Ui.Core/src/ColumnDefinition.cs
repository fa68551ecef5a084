using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
	/// <summary>
	/// Definicja kolumn
	/// </summary>
	[Serializable]
	public class ColumnDefinition
	{
		/// <summary>
		/// Szerokość
		/// </summary>
		[Description("Szerokość")]
		[XmlAttribute]
		public string Width { get; set; }
	}
}
