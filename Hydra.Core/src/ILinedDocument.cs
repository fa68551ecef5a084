/*
 * Document that has lines, a contractor address and a net total.
 */
using System.Collections.Generic;

namespace Hydra.Core
{
	public interface ILinedDocument : IDocument
	{
    IEnumerable<IDocumentLine> Lines { get; }

    IAddress ContractorAddress { get; }

    CurrencyValue Net { get; }
  }
}
