using Worm;
namespace Hydra.Enova
{
	/// <summary>
	/// Типы связей между документами
	/// </summary>
	public enum RelationType
	{
		/// <summary>
		/// Korekta
		/// </summary>
		Korekta = 1,
		/// <summary>
		/// Копирование документа
		/// </summary>
		Kopiowania = 2,
		/// <summary>
		/// Handlowo-magazynowa
		/// </summary>
		HandlowoMagazynowa = 3,
		/// <summary>
		/// Przesunięcie
		/// </summary>
		Przesunięcie = 4,
		/// <summary>
		/// Przesunięcie do
		/// </summary>
		PrzesunięcieDo = 5,
		/// <summary>
		/// MM/ZW: relacja przesunięcia do dokumentu w magazynie docelowym (ta sama co PrzesunięcieDo)
		/// </summary>
		MmZw = PrzesunięcieDo,
		/// <summary>
		/// inwentaryzacja
		/// </summary>
		Inwentaryzacja = 6,
		/// <summary>
		/// inwentaryzacja strata
		/// </summary>
		InwentaryzacjaStrata = 7,
		/// <summary>
		/// Korekta PWZ
		/// </summary>
		KorektaPWZ = 8,
		/// <summary>
		/// kompletacja
		/// </summary>
		Kompletacja = 9,
		/// <summary>
		/// kompletacja Składniki
		/// </summary>
		KompletacjaSkładniki = 10,
		/// <summary>
		/// Wiązania
		/// </summary>
		Wiązania = 11,
		/// <summary>
		/// Zaliczka
		/// </summary>
		Zaliczka = 12,
		/// <summary>
		/// Cykliczna
		/// </summary>
		Cykliczna = 13,
		/// <summary>
		/// Kaucji
		/// </summary>
		Kaucji = 14,
		/// <summary>
		/// RozliczenieKaucji
		/// </summary>
		RozliczenieKaucji = 15,
		/// <summary>
		/// Produkcja Surowce (rozchod)
		/// </summary>
		ProdukcjaSurowce = 16,
		/// <summary>
		/// Produkcja Produkty (przychod)
		/// </summary>
		ProdukcjaProdukty = 17
	}
}
