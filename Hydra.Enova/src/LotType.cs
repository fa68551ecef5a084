/*
 * Bit-built codes not marked [Flags]; the last member ORs 0x100 through 0x8000, giving 0xFF00.
 */
namespace Hydra.Enova
{
	public enum LotType
	{
		Brak = 0,

		Magazynowy = 1,

		Zarezerwowany = 2,

		Zamówiony = 4,

		ZarezerwowanyZamówienie = 0x10,

		ZamówionyZasóbMagazynowy = (4 | 0x100),

		ZamówionyZasób = (8 | 0x100),

		TylkoZassób = (0x100 | 0x200 | 0x400 | 0x800 | 0x1000 | 0x2000 | 0x4000 | 0x8000),
	}
}
