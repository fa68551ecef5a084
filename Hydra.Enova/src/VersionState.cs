/*
 * Twelve status codes from 0 to 11; Ok is 0, so an unset VersionState reads as Ok.
 */
namespace Hydra.Enova
{
	public enum VersionState
	{
		Ok = 0,
		OldDatabase = 1,
		OldConfiguration = 2,
		OldDatabaseWithAddIn = 3,
		NewAddIn = 4,
		NoAddIn = 5,
		NewAndNoAddIn = 6,
		TooOldDatabase = 7,
		OldProgram = 8,
		NoConversionRights = 9,
		OldProgramAndNewAddIn = 10,
		Error = 11,
	}
}
