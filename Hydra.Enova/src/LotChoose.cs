/*
 * Flag codes where 0x104 and 0x204 both contain bit 4, so both test as Wymuszony.
 */
using System;

namespace Hydra.Enova
{
	[Flags]
	public enum LotChoose
	{
		Zabroniony = 0,
		Dozwolony = 1,
		Automatyczny = 2,
		Wymuszony = 4,
		WymuszonyDodawanie = 0x100 + 4,
		WymuszonyZatwierdzanie = 0x200 + 4,
		WgTowaru = 8,
	}

}
