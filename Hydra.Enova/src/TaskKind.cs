/*
 * Values 0 to 4 match TaskDefinitionKind's member values one for one.
 */
namespace Hydra.Enova
{
	/// <summary>
	/// Вид задания
	/// </summary>
	public enum TaskKind
	{
		Undefined = 0,
		Task = 1,
		Event = 2,
		Errand = 3,
		Hire = 4
	}
}
