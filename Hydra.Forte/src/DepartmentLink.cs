/*
 * Link records from HM.ZZ rows with typ 105; Store.Stores reads their SecondId.
 */
using Hydra.Core;
using Worm;

namespace Hydra.Forte
{
	[DbTable("HM.ZZ", Criterion = "typ=105")]
	public class DepartmentLink : LinkBase<DepartmentLink>
	{
	}
}
