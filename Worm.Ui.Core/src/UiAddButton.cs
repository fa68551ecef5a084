using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Worm.Ui.Core
{
	/// <summary>
	/// Definicja sposobu dodawania obiektu
	/// </summary>
	[Serializable]
	public class UiAddButton
	{
		private List<string> _defaultValues;

		#region XmlAttributes
		/// <summary>
		/// Nazwa wyświetlana
		/// </summary>
		[XmlAttribute]
		public string Text { get; set; }
		/// <summary>
		/// Obiekt który nazostanie utworzony
		/// </summary>
		[XmlAttribute]
		public string Type { get; set; }
		/// <summary>
		/// Ikona
		/// </summary>
		[XmlAttribute]
		public string Icon { get; set; }
		/// <summary>
		/// Klawisz skrótu
		/// </summary>
		[XmlAttribute]
		public string KeyGesture { get; set; }
		/// <summary>
		/// Wartość, domyślna która zostanie przekazana do edytora
		/// realizującego dodanie, zwykle to w tym properties trafia
		/// bieżący element tabeli gdy dodajemy przez komende
		/// </summary>

		[XmlAttribute]
		public string Property { get; set; }
		/// <summary>
		/// Filtr dla wyboru obiektów
		/// </summary>
		[XmlAttribute]
		public string Filter { get; set; }
		#endregion
		#region DefaultValues
		/// <summary>
		/// Wartości domyślne
		/// </summary>
		public List<string> DefaultValues
		{
			get { return _defaultValues ?? (_defaultValues = new List<string>()); }
			set { _defaultValues = value; }
		}
		[XmlIgnore]
		public bool DefaultValuesSpecified => DefaultValues.Any();
		#endregion
	}
}
