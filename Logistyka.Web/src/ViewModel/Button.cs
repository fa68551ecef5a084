/*
 * Submit-button view model: an empty value falls back to the title, and a missing name becomes
 * submitBtn, so such buttons post under one field name.
 */
using Worm.Core;

namespace Logistyka.Web.ViewModel
{
	public sealed class Button
	{
		[UsedImplicitly]
		public Button() { }

		public Button(string title, string value, string btnClass = null, string name = null)
		{
			Title = title;
			Value = string.IsNullOrEmpty(value) ? title : value;
			Class = btnClass;
			Name = name ?? "submitBtn";
		}

		public string Name { get; set; }
		public string Title { get; set; } 
		public string Class { get; set; }
		public string Value { get; set; }
	}
}
